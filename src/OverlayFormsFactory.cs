/*
 * Runs the game's Windows Forms windows on one dedicated STA thread. Constructing ExtraForms
 * starts that thread with a hidden UIThreadForm and blocks until its handle exists, after which
 * the static methods forward to it from any thread. Each UIThreadForm method re-invokes itself on
 * the UI thread with Invoke, which makes the caller wait until the method ends, including any
 * modal dialog it opens. The letter writer checks length and banned words before handing text to
 * PostalSystem, and closing a letter reader offers the writer.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

namespace DesktopMeadow;
#pragma warning disable CA1812

/// <summary>
/// Holds the singleton set by its constructor. The static forwarders read instance without a null
/// check, so one must be constructed first.
/// </summary>
public class ExtraForms
{
    #region Init

    public static ExtraForms? instance;
    /// <summary>
    /// A topmost form on the constructing thread, used as owner of the missing-asset warning.
    /// </summary>
    static Form? dummyFormMainThread;
    private UIThreadForm uiThreadHead;

    public static Image? firstRunImage;

    private Thread uiThread;
    private static System.Drawing.Text.PrivateFontCollection formFonts = new();

    [DllImport("USER32.DLL")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    public ExtraForms(Game1 _game)
    {
        game = _game;
        instance = this;

        dummyFormMainThread = new Form()
        {
            TopMost = true
        };
        dummyFormMainThread.Activate();
        dummyFormMainThread.Focus();
        dummyFormMainThread.BringToFront();
        dummyFormMainThread.TopMost = true;

        // Assets live in a FormContent folder found by the platform path helper, and the trailing
        // separator lets file names be appended directly.
        string formContentDir = PlatformSpecifics.XPF.Paths.GetPathToFileInAssembly("FormContent") + Path.DirectorySeparatorChar;

        string firstRunImagePath = formContentDir + "FirstWindowScrollable4_NewMenu.png";
        if (File.Exists(firstRunImagePath))
        {
            firstRunImage = Image.FromFile(firstRunImagePath);
        }
        else
        {
            firstRunImagePath = null;
            MessageBox.Show(dummyFormMainThread, "Couldn't find image FirstWindowScrollable4_NewMenu at "+formContentDir+"\n Reverting to a solid color!", "Failed to locate asset", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        uiThread = new Thread(() =>
        {
            UIThreadForm f = new(Game1.instance!);
            uiThreadHead = f;
            uiThreadHead.Activate();
            uiThreadHead.Focus();
            uiThreadHead.BringToFront();
            uiThreadHead.TopMost = true;
            // The handle, made on this thread, has calls from other threads marshal onto it.
            _ = uiThreadHead.Handle;
            // The flag goes up only after the handle line above, and the lock makes the write
            // visible to the constructor's polling loop.
            lock (HasCreatedUIThreadHeadLock)
            {
                HasCreatedUIThreadHead = true;
            }

            // Starts this thread's message loop, which serves every later Invoke, while
            // SetVisibleCore keeps the form itself from appearing.
            Application.Run(uiThreadHead);
        });
        // Background, so this thread does not keep the process alive after the game exits.
        uiThread.IsBackground = true;
        // Windows Forms dialogs such as OpenFileDialog need a single-threaded apartment, and it
        // must be set before Start.
        uiThread.SetApartmentState(ApartmentState.STA);
        uiThread.Start();

        // Polls once per millisecond until the UI thread sets the flag, so when the constructor
        // returns, uiThreadHead is assigned and ready for the forwarders.
        bool has = false;
        while (!has)
        {
            lock (HasCreatedUIThreadHeadLock)
            {
                has = HasCreatedUIThreadHead;
            }

            Thread.Sleep(1);

        }
    }

    /// <summary>
    /// Guards HasCreatedUIThreadHead, which the UI thread writes and the constructor polls.
    /// </summary>
    object HasCreatedUIThreadHeadLock = new();
    bool HasCreatedUIThreadHead;

    #endregion
    #region Functionality - do not touch pls 

    private Game1 game;

    #endregion

    #region Extensions!

    /// <summary>
    /// Called off the UI thread, each forwarder blocks its caller until the form method finishes,
    /// which for ShowLetter means until the reader closes.
    /// </summary>
    public static void ShowLetter(string s)
    {
        instance.uiThreadHead.ShowLetter(s);
    }
    public static void ShowLetterWrite()
    {
        instance.uiThreadHead.ShowLetterWrite();
    }

    public static void ShowFirstRunWindow()
    {
        instance.uiThreadHead.ShowFirstRunWindow();
    }

    public static void ShowQuitDialog()
    {
        instance.uiThreadHead.ShowQuitDialog();
    }

    public static void InitBaseMenu()
    {
        instance.uiThreadHead.InitBaseMenu();
    }

    public static void SelectResourcePack()
    {
        instance.uiThreadHead.SelectResourcePack();
    }

    public static void ShowSettings()
    {
        instance.uiThreadHead.ShowSettings();
    }
    #endregion
}

public class UIThreadForm : Form
{
    public LetterWriteForm? letterWriteForm;
    public SettingsForm? settingsForm;
    public TaskbarMenuForm? taskbarMenuForm;
    public OpenFileDialog? openResourcePackDialog;
    Game1 game;

    public UIThreadForm(Game1 _game)
    {
        game = _game;
    }

    /// <summary>
    /// Makes sure the handle exists, then always passes false, so Application.Run cannot show this
    /// form and it stays an invisible owner and Invoke target.
    /// </summary>
    protected override void SetVisibleCore(bool value)
    {
        if (!IsHandleCreated)
            CreateHandle();
        value = false; // turn off
        base.SetVisibleCore(value);
    }

    /// <summary>
    /// Lets Invoke call ShowLetter again, with its string argument, on the UI thread.
    /// </summary>
    private delegate void ShowLetterDelegate(string s);

    public void ShowLetter(string s)
    {
        // Invoke is synchronous, so the caller waits while the modal reader is open.
        if (this.InvokeRequired)
        {
            this.Invoke(new ShowLetterDelegate(ShowLetter), new object[] { s });
            return;
        }
        // ShowDialog runs a nested loop on the UI thread, and the using block disposes the reader
        // after it closes.
        using (var letter = new LetterReadForm(s) { Owner = this })
            letter.ShowDialog();
    }
    public void ShowLetterWrite()
    {
        if (InvokeRequired)
        {
            this.Invoke(new MethodInvoker(ShowLetterWrite));
            return;
        }

        // Only one writer at a time: while one is open, further calls do nothing. FormClosed
        // clears the field, and the closed writer is disposed.
        if (letterWriteForm is null)
        {
            letterWriteForm = new LetterWriteForm
            {
                Owner = this
            };
            letterWriteForm.FormClosed += LetterWriteClosedEvent;
            using (letterWriteForm)
                letterWriteForm.ShowDialog();

            return;
        }


    }
    public void ShowFirstRunWindow()
    {
        if (InvokeRequired)
        {
            this.Invoke(new MethodInvoker(ShowFirstRunWindow));
            return;
        }
        // Shown modeless, so this returns at once and each call opens another help window.
        new StartupHelpForm()
        {
            Owner = this,
        }.Show();
    }

    public void ShowQuitDialog()
    {
        if (InvokeRequired)
        {
            this.Invoke(new MethodInvoker(ShowQuitDialog));
            return;
        }
        // On Yes the tray icon is removed before quitting. taskbarMenuForm is dereferenced without
        // a check, so InitBaseMenu must have run first.
        if (MessageBox.Show(this, "Would you like to quit the Desktop Meadow?", "Would you like to quit?", MessageBoxButtons.YesNo) == DialogResult.Yes)
        {
            taskbarMenuForm!.DisposeTrayIcon();
            Game1.Quit();
        }


    }

    public void InitBaseMenu()
    {
        if (InvokeRequired)
        {
            this.Invoke(new MethodInvoker(InitBaseMenu));
            return;
        }

        // Created here so the tray menu lives on the UI thread.
        taskbarMenuForm = new TaskbarMenuForm();
    }

    public void SelectResourcePack()
    {
        if (InvokeRequired)
        {
            this.Invoke(new MethodInvoker(SelectResourcePack));
            return;
        }

        // Only one picker at a time, since the field is non-null only while the modal dialog is
        // open and is disposed and cleared after it closes.
        if (openResourcePackDialog is null)
        {
            openResourcePackDialog = new OpenFileDialog();

            openResourcePackDialog.InitialDirectory = Path.GetDirectoryName(Game1.defaultPackPath);
            openResourcePackDialog.Title = "Select resource pack...";
            openResourcePackDialog.DefaultExt = ".zip";
            openResourcePackDialog.Filter = "Resource Packs (*.zip)|*.zip";
            openResourcePackDialog.CheckFileExists = true;
            openResourcePackDialog.CheckPathExists = true;
            openResourcePackDialog.Multiselect = false;

            if (openResourcePackDialog.ShowDialog() == DialogResult.OK)
            {
                // The pack loads only on OK, and cancelling does nothing.
                ResourcePackLoader.instance.LoadResourcePack(openResourcePackDialog.FileName);
            }

            openResourcePackDialog.Dispose(); openResourcePackDialog = null;
        }
    }

    public void ShowSettings()
    {
        if (InvokeRequired)
        {
            this.Invoke(new MethodInvoker(ShowSettings));
            return;
        }

        // The SettingsForm constructor does all the work: it shows the quit prompt, then closes.
        new SettingsForm();
    }
    private void LetterWriteClosedEvent(object? sender, EventArgs args)
    {
        letterWriteForm = null;
    }

    private void SettingsWindowClosedEvent(object? sender, EventArgs args)
    {
        settingsForm = null;
    }
}

/// <summary>
/// A fixed-size topmost window with one capped text box and a Send button. Sending validates the
/// text, hides the window and reports the result.
/// </summary>
public class LetterWriteForm : Form
{
    ExTextBox textBox;
    public LetterWriteForm()
    {
        Size = new Size(490, 700);
        Text = "Letter Writer!";
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        ShowIcon = false;
        BackColor = Color.FromArgb(135, 161, 132);
        TopMost = true;

        int margin = 10;

        textBox = new ExTextBox();
        textBox.WordWrap = true;
        textBox.Multiline = true;
        textBox.Location = new(margin, margin);
        textBox.Font = ResourcePackLoader.instance.forms_letterFont!;
        // The text box fills the client area minus a 10-pixel margin on each side, so the Send
        // button overlaps its bottom right corner.
        textBox.Size = new(ClientSize.Width - margin * 2, ClientSize.Height - margin * 2);
        textBox.Text = "Dear friendly stranger,\r\nHi!...";
        textBox.Margin = new Padding(20);
        // Caps the letter at 300 characters, while TextBoxKeyPress keeps the five-line cap.
        textBox.MaxLength = 300;
        textBox.KeyPress += TextBoxKeyPress;
        textBox.BackColor = Color.FromArgb(219, 207, 177);
        Controls.Add(textBox);

        Button sendButton = new ();
        sendButton.Size = new(100, 100);
        sendButton.Location = new(ClientRectangle.Width - sendButton.Width, ClientRectangle.Height - sendButton.Height);
        sendButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        sendButton.Text = "Send!";
        sendButton.BackColor = Color.FromArgb(109, 130, 107);
        sendButton.ForeColor = Color.White;
        sendButton.Font = ResourcePackLoader.instance.forms_letterFont!;
        sendButton.Click += OnSendPressed;
        Controls.Add(sendButton);


        var tt = new ToolTip();
        tt.IsBalloon = true;
        tt.SetToolTip(sendButton,$"Click this to send your message into someone else's meadow!");

        // Puts the text box behind the Send button it overlaps.
        textBox.SendToBack();
        BackgroundImageLayout = ImageLayout.Stretch;

        Shown += OnShown;
        Font = ResourcePackLoader.instance.forms_letterFont!;
    }

    public void DisplayLetterWrite()
    {
        Show();
    }
    void OnShown(object? sender, EventArgs args)
    {
        Rectangle resolution = Screen.PrimaryScreen.Bounds;
        // Centers the window on the primary screen, e.g. on a 1920x1080 screen at the origin, the
        // 490x700 form goes to (715, 190).
        Location = new(resolution.X + (resolution.Width / 2) - (Size.Width / 2), resolution.X + (resolution.Height / 2) - (Size.Height / 2));
        BringToFrontForFuckingReal();
    }
    public void BringToFrontForFuckingReal()
    {
        if (this.InvokeRequired)
        {
            this.Invoke(new Action(BringToFrontForFuckingReal));
            return;
        }

        Activate();
        Focus();
        this.BringToFront();
        this.TopMost = true;
    }

    void TextBoxKeyPress(object? sender, KeyPressEventArgs e)
    {
        // Enter is swallowed once there are five or more lines, since it would start a sixth.
        if (textBox.Lines.Length >= 5 && e.KeyChar == (char)Keys.Enter)
        {
            e.Handled = true;
            //only if enter was pressed
            return;
        }

        // Text that still passes five lines, such as from a paste, is reverted by an Undo queued
        // at input priority on the current dispatcher.
        if (textBox.Lines.Length > 5)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Input, new Action(()=> {
                textBox.Undo();
            }));
            //max of 5 lines
        }
    }

    /// <summary>
    /// Checks run in order (empty text, under 10 characters, then a banned word), and the first
    /// failure shows a message and returns; e.g. "Hi there" has 8 characters and stops at the
    /// second check.
    /// </summary>
    void OnSendPressed(object? sender, EventArgs args)
    {
        if(textBox.Text == string.Empty)
        {
            EhDependencies.FlexibleMessageBox.Show(this, "Your letter is empty- write something nice before sending it!", "Uh oh!");
            return;
        }
        if (textBox.Text.Length < 10)
        {
            EhDependencies.FlexibleMessageBox.Show(this, "Write at least 10 characters before sending your letter!", "Too short!");
            return;
        }
        string bword = CensorText.ContainsBannedWord(textBox.Text);
        if (bword != string.Empty)
        {
            EhDependencies.FlexibleMessageBox.Show(this, $"A quick profanity check turned up a bad word in your letter - please remove it before sending!", "Hmm...");
            textBox.Focus();
            // The banned-word check matches on lowercased text, so the case-insensitive IndexOf
            // finds the word in the original and selects it for the writer to edit.
            textBox.Select(textBox.Text.IndexOf(bword, StringComparison.OrdinalIgnoreCase), bword.Length);
            return;
        }
        
        // The window is hidden while sending, but the result message still uses it as owner.
        Hide();
        // SendText returns whether sending worked, and either outcome is reported before closing.
        if (PostalSystem.SendText(textBox.Text))
            EhDependencies.FlexibleMessageBox.Show(this, $"Assuming it's kind, your message was sent into the heap of letters fluttering between meadows. We hope someone will connect with it!\n(note this is, of course, a moderated system.)", "Thank you!");

        else
            EhDependencies.FlexibleMessageBox.Show(this, "We had some trouble sending your message - maybe you're not connected to the internet? We'll try again at the next bird delivery!");


        // Close ends the ShowDialog call in ShowLetterWrite, handing control back to that method.
        Close();
    }

    /// <summary>
    /// A TextBox that paints a grey hint over itself while it is empty, unfocused and has a hint
    /// set.
    /// </summary>
    public class ExTextBox : TextBox
    {
        private string hint;

        public string Hint
        {
            get { return hint; }
            set
            {

                hint = value; 
                this.Invalidate();
            }

        }

        protected override void WndProc(ref Message m)
        {
            // The base paint runs first so the hint is drawn on top of the finished control.
            base.WndProc(ref m);
            const int WM_PAINT = 0xF;
            if (m.Msg == WM_PAINT && !this.Focused && string.IsNullOrEmpty(this.Text) && !string.IsNullOrEmpty(Hint))
            {
                using (Graphics g = this.CreateGraphics())
                {
                    TextRenderer.DrawText(g, this.Hint, Font, this.ClientRectangle, SystemColors.GrayText, BackColor, TextFormatFlags.Default);
                }
            }
        }
    }
}

/// <summary>
/// Shows one letter over the resource pack's stationery and offers the writer after it closes.
/// </summary>
public class LetterReadForm : Form
{
    Label textLabel;

    /// <summary>
    /// Applies its InterpolationMode before the normal paint; the reader uses NearestNeighbor so
    /// stretched pixels stay hard-edged.
    /// </summary>
    public class PictureBoxWithInterpolationMode : PictureBox
    {
        public System.Drawing.Drawing2D.InterpolationMode InterpolationMode { get; set; }
        protected override void OnPaint(PaintEventArgs paintEventArgs)
        {
            paintEventArgs.Graphics.InterpolationMode = InterpolationMode;
            base.OnPaint(paintEventArgs);
        }
    }

    public LetterReadForm(string text)
    {
        Size = new Size(550, 745);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        ShowIcon = false;
        TopMost = true;
        Text = "A letter from someone else's Meadow";

        Rectangle resolution = Screen.PrimaryScreen.Bounds;
        Location = new(resolution.X + (resolution.Width / 2) - (Size.Width / 2), resolution.X + (resolution.Height / 2) - (Size.Height / 2));
        // The stationery serves both as the form background and as the stretched picture box
        // image.
        BackgroundImage = ResourcePackLoader.instance.forms_stationery;
        BackgroundImageLayout = ImageLayout.Stretch;

        PictureBoxWithInterpolationMode pictureBox = new();
        pictureBox.Location = ClientRectangle.Location;
        pictureBox.Dock = DockStyle.Fill;
        pictureBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
        pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
        pictureBox.Image = ResourcePackLoader.instance.forms_stationery;
        pictureBox.BorderStyle = BorderStyle.None;
        Controls.Add(pictureBox);

        textLabel = new Label();
        textLabel.Location = Point.Empty;
        textLabel.Size = pictureBox.Size;
        textLabel.Dock = DockStyle.Fill;
        textLabel.Font = ResourcePackLoader.instance.forms_letterFont!;
        AutoScaleMode = AutoScaleMode.Font;
        textLabel.BackColor = Color.Transparent;
        textLabel.Text = text;
        textLabel.AutoSize = false;
        textLabel.Padding = new(50);
        textLabel.BorderStyle = BorderStyle.None;

        // The label is parented to the picture box so its transparent background shows the
        // stationery behind the text, and the 50-pixel padding keeps text off the edges.
        textLabel.Parent = pictureBox;
        pictureBox.Controls.Add(textLabel);

        pictureBox.SendToBack();


        Shown += OnShown;
        FormClosed += OnFormClosed;
    }

    void ScaleFont(Label lab)
    {
        //To achieve the second step you need to calculate the size of the current text in the label and next, using these data, adjust the size of the font (create the more large or more small font).

        SizeF extent = TextRenderer.MeasureText(lab.Text, lab.Font);

        float hRatio = lab.Height / extent.Height;
        float wRatio = lab.Width / extent.Width;
        float ratio = (hRatio < wRatio) ? hRatio : wRatio;

        float newSize = lab.Font.Size * ratio;

        if (newSize < lab.Font.Size)
            lab.Font = new Font(lab.Font.FontFamily, newSize, lab.Font.Style);
    }
    void OnShown(object? sender, EventArgs args)
    {
        BringToFrontForFuckingReal();
    }

    /// <summary>
    /// Runs on the UI thread, so ShowLetterWrite sees no InvokeRequired and opens the modal writer
    /// directly from here.
    /// </summary>
    void OnFormClosed(object? sender, EventArgs args)
    {
        Hide();
        if(EhDependencies.FlexibleMessageBox.Show($"Would you like to send your own letter to someone else's Meadow?\nYou can do this any time a bird makes a delivery.", "Send your own letter!", MessageBoxButtons.YesNo) == DialogResult.Yes)
        {
            ExtraForms.ShowLetterWrite();
        }
        
    }

    public void BringToFrontForFuckingReal()
    {
        if (this.InvokeRequired)
        {
            this.Invoke(new Action(BringToFrontForFuckingReal));
            return;
        }

        Activate();
        Focus();
        this.BringToFront();
        this.TopMost = true;
    }
}

/// <summary>
/// A quit prompt rather than a settings window: Yes ends the process with exit code 0, and No
/// closes the form.
/// </summary>
public class SettingsForm : Form 
{
    public SettingsForm()
    {
        base.Show();
        if (MessageBox.Show("Would you like to quit the Desktop Meadow?", "Would you like to quit?", MessageBoxButtons.YesNo) == DialogResult.Yes)
        {
            System.Environment.Exit(0);
        }
        Close();
    }
}
