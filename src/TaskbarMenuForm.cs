/*
 * Puts the program's own icon in the notification area with a right-click menu for writing
 * letters, viewing the delivery schedule, loading a resource pack, getting uninstall help and
 * quitting. DisposeTrayIcon takes the icon away again.
 */
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

namespace DesktopMeadow {
	public class TaskbarMenuForm : Form {
		NotifyIcon notifyIcon;
		ContextMenu contextMenu;

		public TaskbarMenuForm() {
			notifyIcon = new NotifyIcon();
			notifyIcon.Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);

			contextMenu = new ContextMenu(new MenuItem[] {
				new MenuItem("Send new letter", (a, b) => {
					ExtraForms.ShowLetterWrite();
				}),
				new MenuItem("View bird delivery schedule", (a, b) => {
					ExtraForms.ShowLetter(Scheduler.scheduledDeliveriesText);
				}),
				CreateSubMenu("Advanced", new MenuItem[] {
					new MenuItem("Load resource pack", (a, b) => {
						ExtraForms.SelectResourcePack();
					}),
					new MenuItem("Uninstall the Desktop Meadow", (a, b) => {
						// Opens through the shell the path built from an empty file name next to
						// the assembly, then tells the user how to remove the app by hand.
						PlatformSpecifics.XPF.Shell.Open(
							PlatformSpecifics.XPF.Paths.GetPathToFileInAssembly("")
						);

						MessageBox.Show(
							"If you're having trouble uninstalling, quit the Meadow and delete this folder!"
						);
					})
				}),
				new MenuItem("Quit Desktop Meadow", (a, b) => {
					ExtraForms.ShowQuitDialog();
				})
			});
			notifyIcon.ContextMenu = contextMenu;



			notifyIcon.Text = "Desktop Meadow";
			notifyIcon.Visible = true;
		}

		public void DisposeTrayIcon() {
			// Hiding the icon first takes it out of the tray before it is disposed.
			notifyIcon.Visible = false;
			notifyIcon.Dispose();
		}

		MenuItem CreateSubMenu(string submenuName, MenuItem[] subMenuItems) {
			MenuItem masterMenuItem = new MenuItem(submenuName);
			masterMenuItem.MenuItems.AddRange(subMenuItems);
			return masterMenuItem;
		}
	}
}
