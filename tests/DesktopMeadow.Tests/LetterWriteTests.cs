/*
 * Opens the letter writer on a background thread and fills and sends it on the writer's own
 * thread, reading each answer box the program shows through Dialogs. The writer stays open after
 * each refusal, so one window serves all four letters. A separate test calls the banned-word check
 * directly.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DesktopMeadow.Tests;

[Collection("Meadow")]
public class LetterWriteTests
{
    public LetterWriteTests(MeadowFixture meadow) { }

    /// <summary>The letter writer, once it is shown.</summary>
    internal static LetterWriteForm OpenedWriter()
    {
        LetterWriteForm writer = null;
        // Polls every 50 ms, for up to 20 s, until a LetterWriteForm is both open and visible; the
        // assignment inside the condition keeps the last one found.
        Wait.Until(() => (writer = Application.OpenForms.Cast<Form>().OfType<LetterWriteForm>().FirstOrDefault()) is { Visible: true });
        return writer;
    }

    static string Send(LetterWriteForm writer, string text, string expectedBox)
    {
        var box = Dialogs.Controls(writer).OfType<LetterWriteForm.ExTextBox>().Single();
        var send = Dialogs.Controls(writer).OfType<Button>().Single();
        string selected = null;
        // The text is set, the button clicked and the selection read on the writer's thread, which
        // owns the controls; Invoke waits for the block to finish, so selected is set when it
        // returns.
        writer.Invoke(new Action(() =>
        {
            box.Text = text;
            send.PerformClick();
            selected = box.SelectedText;
        }));
        Assert.Contains(expectedBox, Dialogs.WaitFor(expectedBox));
        return selected;
    }

    [Fact]
    public void WriterRefusesEmptyShortAndRudeLettersThenSendsAGoodOne()
    {
        new Thread(ExtraForms.ShowLetterWrite) { IsBackground = true }.Start();
        LetterWriteForm writer = OpenedWriter();

        Send(writer, "", "Your letter is empty");
        Send(writer, "Hi there", "Write at least 10 characters");
        // A rude letter is refused with the offending word selected in the box, and Send returns
        // that selection.
        Assert.Equal("SHIT", Send(writer, "What a SHIT day, friend", "profanity check"));
        Assert.True(writer.Visible);

        Send(writer, "Hello friend, have a calm day.", "Thank you!");
        Wait.Until(() => writer.IsDisposed || !writer.Visible);
        Assert.Equal("Hello friend, have a calm day.", PostalSystem.GetLetter());
    }

    [Fact]
    public void BannedWordsAreFoundInAnyCaseAndInsideLongerWords()
    {
        Assert.Equal("", CensorText.ContainsBannedWord("A kind letter from a friend"));
        Assert.Equal("piss", CensorText.ContainsBannedWord("PISS off"));
        // The Scunthorpe case shows that a match inside a longer word counts, and that the word is
        // returned in lower case.
        Assert.Equal("cunt", CensorText.ContainsBannedWord("Greetings from Scunthorpe"));
    }
}
