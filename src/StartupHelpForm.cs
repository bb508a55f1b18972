/*
 * Shows the first-run help image in a scrollable window with three invisible buttons over spots in
 * the picture, each opening a web page through the shell. Button positions are given in the
 * image's own pixels and multiplied by the factor that fits the image to the panel width, so they
 * stay on their marks. The form shows itself from the constructor and is pushed to the front once
 * it appears.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DesktopMeadow {
	public class StartupHelpForm : Form {
		public StartupHelpForm() {
			this.Width = 768;
			this.Height = (int)(this.Width * 0.8f);

			FormBorderStyle = FormBorderStyle.FixedToolWindow;

			Panel holder = new Panel();
			holder.Dock = DockStyle.Fill;
			holder.BackColor = System.Drawing.Color.Red;
			holder.Location = Point.Empty;

			holder.AutoScroll = true;
			holder.AutoSize = true;


			this.Controls.Add(holder);

			var pictureBox = new PictureBox();
			pictureBox.Image = ExtraForms.firstRunImage;
			pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
			pictureBox.Anchor = AnchorStyles.Top;
			pictureBox.Location = Point.Empty;
			pictureBox.Width = holder.Width;
			float aspectRatio = (float)pictureBox.Image.Height / pictureBox.Image.Width;
			// The height follows the image's aspect ratio: a 1000 by 800 image gives 0.8, so a
			// panel 750 px wide shows it 600 px tall.
			pictureBox.Height = (int)(aspectRatio * holder.Width);

			holder.Controls.Add(pictureBox);


			int[] buttonPosX = new int[]{37, 682, 851};
			int[] buttonPosY = new int[]{474, 454, 454};
			int[] buttonSzX = new int[]{433, 142, 142};
			int[] buttonSzY = new int[]{101, 142, 142};

			// An image 1200 px tall shown 600 px tall gives 0.5. The first button, at (37, 474)
			// and sized 433 by 101, then lands at (18, 237) sized 216 by 50.
			float scale = (float)pictureBox.Height / pictureBox.Image.Height;

			Color buttonClickColor = Color.FromArgb(128, Color.Black);

			for (int i = 0; i < 3; i++) {
				var newButton = new Button();
				newButton.Location = new Point(
					(int)(scale * buttonPosX[i]),
					(int)(scale * buttonPosY[i])
				);

				newButton.Size = new Size(
					(int)(scale * buttonSzX[i]),
					(int)(scale * buttonSzY[i])
				);

				// Transparent colours and a zero-width flat border leave only the picture visible;
				// pressing a button darkens its area with half-alpha black.
				newButton.BackColor = Color.Transparent;
				newButton.ForeColor = Color.Transparent;

				newButton.FlatAppearance.BorderSize = 0;
				newButton.FlatStyle = FlatStyle.Flat;
				newButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
				newButton.FlatAppearance.MouseDownBackColor = buttonClickColor;

				switch (i) {
					case 0:
						newButton.Click += (s, e) => {
							PlatformSpecifics.XPF.Shell.Open("https://patreon.com/example-creator");
						};
					break;

					case 1:
						newButton.Click += (s, e) => {
							PlatformSpecifics.XPF.Shell.Open("http://meadow-links.example/DiscordRedirect");
						};
					break;

					case 2:
						newButton.Click += (s, e) => {
							PlatformSpecifics.XPF.Shell.Open("http://twitter.com/example_creator");
						};
					break;
				}

				pictureBox.Controls.Add(newButton);
			}

            // Widening the form by the scrollbar width keeps a vertical scrollbar from covering
            // part of the image.
            this.Width += SystemInformation.VerticalScrollBarWidth;
            this.Show();
            this.Shown += this.OnShown;
		}

        public void OnShown(object sender, EventArgs args)
        {
            BringToFrontForFuckingReal();
        }

        public void BringToFrontForFuckingReal()
        {
            // Calls from other threads are marshalled onto the form's own thread before its
            // members are touched. Setting TopMost keeps the form above other windows afterwards.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(BringToFrontForFuckingReal));
            }
            else
            {
                this.Activate();
                this.Focus();
                this.BringToFront();
                this.TopMost = true;
            }
        }
	}
}
