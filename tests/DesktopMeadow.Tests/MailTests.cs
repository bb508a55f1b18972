/*
 * Runs a MailboxVisual by hand in 0.05 s updates to watch its bird bring a letter to the perch and
 * fly off once the letter is read. The running letter server, reached through PostalSystem,
 * decides which letter text is handed out. Reading a letter brings up boxes that Dialogs answers,
 * the last of them inviting the user to send their own letter.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace DesktopMeadow.Tests;

[Collection("Meadow")]
public class MailTests
{
    readonly MeadowFixture meadow;

    public MailTests(MeadowFixture meadow) { this.meadow = meadow; }

    static MailboxVisual BirdOnPerch()
    {
        // The bird lands on the second point and ends at the third.
        var mailbox = new MailboxVisual(new Vector2(520, 460), new Vector2(500, 400), new Vector2(700, 300));
        mailbox.DeliverNewLetter();
        // The loop is capped at 200 updates, 10 s of game time, so a stuck bird ends it and the
        // callers' asserts fail instead of hanging.
        for (int i = 0; i < 200 && mailbox.birb.curStage != MailboxVisual.MailBirb.Stage.Land; i++)
            mailbox.Update(0.05f);
        return mailbox;
    }

    [Fact]
    public void MailBirdBringsTheLetterAndLeavesOnceItIsRead()
    {
        MailboxVisual mailbox = BirdOnPerch();
        Assert.Equal(new Vector2(500, 400), mailbox.birb.position);
        // One more update shows that the bird stays perched while the letter is unread.
        mailbox.Update(0.05f);
        Assert.Equal(MailboxVisual.MailBirb.Stage.Land, mailbox.birb.curStage);

        mailbox.ReadLetter();
        Dialogs.WaitFor("Send your own letter!");
        for (int i = 0; i < 200 && mailbox.birb.curStage != MailboxVisual.MailBirb.Stage.WAIT; i++)
            mailbox.Update(0.05f);
        Assert.Equal(new Vector2(700, 300), mailbox.birb.position);
    }

    [Fact]
    public void FirstLetterIsTheWelcomeThenLettersComeFromTheServer()
    {
        // Clearing the flag makes the next read deliver the welcome letter instead of one from the
        // server; reading it sets the flag again, as the last assert checks.
        SaveData.SetVal(SaveData.HasGottenFirstLetter, false);
        BirdOnPerch().ReadLetter();
        Assert.Contains("Welcome to your meadow", Dialogs.WaitFor("Welcome to your meadow"));
        Dialogs.WaitFor("Send your own letter!");

        // A letter sent to the server comes back as the next letter read.
        Assert.True(PostalSystem.SendText("Dear stranger, the meadow is lovely today."));
        BirdOnPerch().ReadLetter();
        Assert.Contains("the meadow is lovely today", Dialogs.WaitFor("the meadow is lovely today"));
        Assert.True(SaveData.CheckVal<bool>(SaveData.HasGottenFirstLetter));
    }

    [Fact]
    public void LetterServerOutOfReachGivesTheFailureText()
    {
        Assert.True(PostalSystem.SendText("A letter that comes back"));
        Assert.Equal("A letter that comes back", PostalSystem.GetLetter());
        // A second GetLetter straight after gives the failure text, the same text that comes back
        // below when the server is down.
        Assert.StartsWith("Shoot and darn", PostalSystem.GetLetter());

        // With the server stopped, SendText reports false; the finally block restarts the server
        // so later tests in the shared collection still have one.
        meadow.StopServer();
        try
        {
            Assert.False(PostalSystem.SendText("Nobody is there"));
            Assert.StartsWith("Shoot and darn", PostalSystem.GetLetter());
        }
        finally
        {
            meadow.StartServer();
        }
    }
}
