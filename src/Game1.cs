/*
 * Runs the transparent overlay that decorates the desktop. Initialize and LoadContent set up saved
 * state, menus, the delivery poller, the mailbox and the resource pack, falling back to the
 * bundled default pack if the saved one fails to load. Each Update slides the lower-left buttons,
 * refreshes the window list, checks for a letter delivery, and spawns or recalls birds in a pool
 * of eight. Draw plants swaying sprites along window tops and advances and draws the birds, so
 * bird motion runs at the draw rate.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using MonoGame.Extended;

using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

using XPFWindow = DesktopMeadow.PlatformSpecifics.XPFWindow;
using static DesktopMeadow.PlatformSpecifics.XPF;
using OverlayWindow;

namespace DesktopMeadow {
	using static StupidSimpleIMGUI.UI;
	public class Game1 : FullMonitorOverlayGame {
		//IS THIS ALREADY RUNNING??
		static System.Threading.Mutex mutex = new Mutex(true, "{8F6F0AC4-B9A1-45ff-A8CF-72F04E6BDE8F}");

		public static Game1 instance;
		SpriteBatch spriteBatch;

		ExtraForms extraForms;
		MailboxVisual mailboxVisual;
		SchedulePoll schedulePoll;

		SaveData saveData;
		ResourcePackLoader resourcePackLoader;

		AmbientBird[] birdPool = new AmbientBird[8];
		float birdTimer = Scheduler.firstTimeToBird;

		public static string defaultPackEmbedded = Paths.GetPathToFileInAssembly("Resource Packs\\Default - Do Not Touch.zip");
		public static string defaultPackPath = Paths.GetPathToAppData("DefaultPack.zip");
		System.Drawing.Rectangle monitorArea;

		SpriteFont font;


		FastRandom gameRandom = new FastRandom();

		const int maxBirdWindowZ = 4;

		int curFPSCount;
		int[] FPSAvg = new int[16];

		/// <summary>
		/// Next(100) + 1 gives a value from 1 to 100 for the bed along the screen bottom. It is
		/// never IntPtr.Zero, which marks birds without a window, and it seeds that bed's layout
		/// the way a window handle does.
		/// </summary>
		IntPtr baseBedHandle = (IntPtr)(new Random().Next(100) + 1);

		public Game1() {
			instance = this;
		}

		public static void Quit() {
			instance.saveData.WriteDataToFile();
			instance.Exit();
		}

		protected override void Initialize() {
            // A zero timeout makes this a non-blocking check of the named mutex, so a second
            // launch shows the message instead of waiting.
            if (!mutex.WaitOne(TimeSpan.Zero, true))
            {
                System.Windows.Forms.MessageBox.Show("The Desktop Meadow is already running! Right click on the flower icon in your taskbar tray to exit.");
                this.Exit();
            }

			saveData = new SaveData();
			resourcePackLoader = new ResourcePackLoader();

			extraForms = new ExtraForms(this);

			ExtraForms.InitBaseMenu();

			schedulePoll = new SchedulePoll();
			schedulePoll.Init();
			schedulePoll.UpdateDuties();

			monitorArea = GetMonitorArea();

			//SET UP MAILBOX STUFF


			Vector2 res = new Vector2(monitorArea.Width, monitorArea.Height);

			// The mailbox sits 80 px left of the bottom-right corner and the mail bird one mailbox
			// height above it. The bird's destination is three mailbox heights up and 192 px past
			// the right edge.
			Vector2 mailboxPos = res - Vector2.UnitX * 80;
			Vector2 mailbirdPos = mailboxPos - Vector2.UnitY * mailboxSize * MailboxVisual.mailboxScale;
			Vector2 mailbirdDestinationPos = res - Vector2.UnitY * mailboxSize * MailboxVisual.mailboxScale * 3 + Vector2.UnitX * 16 * 12;

			mailboxVisual = new MailboxVisual(mailboxPos, mailbirdPos, mailbirdDestinationPos);

			//comment out to disable postal system right now
			mailboxVisual.DeliverNewLetter();

			//start letter - only place one if this is your first time opening the app
			if (!saveData.Check<bool>(SaveData.HasGottenFirstLetter)) {
				mailboxVisual.DeliverNewLetter();
			}

			// The flag is written to file at once, so the first-run window appears on one launch
			// only.
			if (!saveData.Check<bool>(SaveData.HasShownFirstRunWindow)) {
				ExtraForms.ShowFirstRunWindow();
				saveData.Set<bool>(SaveData.HasShownFirstRunWindow, true);
				saveData.WriteDataToFile();
			}

			base.Initialize();

		}

		protected override void LoadContent() {
			spriteBatch = new SpriteBatch(GraphicsDevice);
			font = Content.Load<SpriteFont>("Arial");

			//load default resource pack
			if (saveData.Check<string>(SaveData.LastLoadedResourcePack) == "") {
				saveData.Set<string>(SaveData.LastLoadedResourcePack, defaultPackPath); //default pack
			}

			//can crash when custom resource pack does not exist
			try {
				resourcePackLoader.LoadResourcePack(saveData.Check<string>(SaveData.LastLoadedResourcePack));
			} catch {
				//try to fallback onto default pack
				//if default pack has been deleted or removed, reinstate it 
				saveData.Set<string>(SaveData.LastLoadedResourcePack, defaultPackPath); //default pack
				try {
					// Overwriting the app-data copy with the bundled pack restores a deleted or
					// damaged default before the second load attempt. If that also throws, the
					// error is shown and Quit saves and exits.
					File.Copy(defaultPackEmbedded, defaultPackPath, true);
					resourcePackLoader.LoadResourcePack(saveData.Check<string>(SaveData.LastLoadedResourcePack));
				} catch {
					PlatformSpecifics.XPF.Alert.ShowTerminalError(
						"Critical Error - Can't Find or Read Resource Pack",
						"Failed to locate the default resource pack to fall back on - please replace the 'Default - Do Not Touch.zip' file in " + defaultPackPath
					);

					Quit();
				}
			}
		}

		protected override void UnloadContent() {
		}

		/// <summary>
		/// Takes the first free slot; when all eight birds are busy, the request is dropped.
		/// </summary>
		void CreateAmbientBird(float curTime, IntPtr windowTarget) {
			for (int i = 0; i < birdPool.Length; i++) {

				if (birdPool[i].curStage == AmbientBird.Stage.END) {
					birdPool[i] = AmbientBird.CreateBird(GetMonitorArea().Width, curTime, windowTarget);
					break;
				}
			}
		}

		float Lerp(float a, float b, float f) {
			return a + f * (b - a);
		}

		float lowerLeftMenuY = float.MaxValue;
		protected override void Update(GameTime gameTime) {
			var time = gameTime.TotalGameTime;
			float timeSinceStart = (float)time.TotalSeconds;
			float deltaTime = gameTime.ElapsedGameTime.Ticks / (float)TimeSpan.TicksPerSecond;

			var monitorArea = GetMonitorArea();

			var mouseState = Mouse.GetState();

			BeginNewFrame(mouseState);

			{
				int buttonWidth = 48;
				int buttonHeight = 48;

				int buttonPadding = 2;

				float buttonTop = monitorArea.Height - buttonHeight - buttonPadding;

				// This hot zone covers both buttons plus 60 px of slack: on a monitor 1080 px high
				// it spans x 0 to 164 and y 968 to 1080.
				if (new Rectangle(0, monitorArea.Height - (buttonPadding * 2 + buttonHeight + 60), buttonPadding * 4 + buttonWidth * 2 + 60, buttonPadding * 2 + buttonHeight + 60).Contains(mouseState.X, mouseState.Y)) {
					// The factor is 10 * deltaTime, about 0.167 at 60 fps, so each frame covers
					// roughly a sixth of the remaining distance.
					lowerLeftMenuY = Lerp(lowerLeftMenuY, buttonTop, 10 * deltaTime);
				} else {
					lowerLeftMenuY = Lerp(lowerLeftMenuY, monitorArea.Height + 5, 10 * deltaTime);
				}

				// Clamping holds the buttons between fully shown (1030 on a 1080 monitor) and an 8
				// px strip at the bottom edge. It also pulls the float.MaxValue start value into
				// range on the first frame and absorbs overshoot when deltaTime is large.
				lowerLeftMenuY = Math.Min(Math.Max(lowerLeftMenuY, buttonTop), monitorArea.Height - 8);

				// The dialogs block until closed, so they open off the game thread.
				if (Button(new Rectangle(buttonPadding, (int)lowerLeftMenuY, buttonWidth, buttonHeight), sendIconSrcRect)) {
					new Thread(ExtraForms.ShowLetterWrite).Start();
				}
				if (Button(new Rectangle(buttonPadding * 3 + buttonWidth, (int)lowerLeftMenuY, buttonWidth, buttonHeight), settingsIconSrcRect)) {
					new Thread(ExtraForms.ShowSettings).Start();
				}
			}

			Windows.RefreshWindowList();

			{
				bool lockTaken = false;
				try {
					// TryEnter returns at once, so if another thread holds tasksData, the delivery
					// check is skipped for this frame instead of stalling the loop.
					lockTaken = Monitor.TryEnter(schedulePoll.tasksData);
					if (lockTaken && schedulePoll.tasksData.LetterDeliveryTrigger()) {
						mailboxVisual.DeliverNewLetter();
					}
				} finally {
					if (lockTaken) {
						Monitor.Exit(schedulePoll.tasksData);
					}
				}

				//window stuffs -> spawn a bird
				if (timeSinceStart > birdTimer && Windows.openWindows.Count > 0) {
					// The timer moves forward even when no window qualifies or the pool is full,
					// which keeps spawn attempts spaced out.
					birdTimer =
						timeSinceStart + Progression.GetNextTimeToBird((int)SaveData.CheckVal<long>(SaveData.UniqueDaysRun));

					// Only the first four windows in the list, at most, are candidates, and any
					// whose x lies past the monitor width is skipped.
					int maxIters = Math.Min(maxBirdWindowZ, Windows.openWindows.Count);
					for (int i = 0; i < maxIters; i++) {
						if (Windows.openWindows[i].x < monitorArea.Width) {
							CreateAmbientBird(timeSinceStart, Windows.openWindows[i].XPFHandle);
							break;
						}
					}
				}

				for (int i = 0; i < birdPool.Length; i++) {
					// Any active bird whose window has left the lookup is detached and sent away,
					// including landed ones. Draw then runs it in the loose-bird pass.
					if (birdPool[i].curStage != AmbientBird.Stage.END && !Windows.openWindowsLookup.ContainsKey(birdPool[i].targetWindowID)) {
						birdPool[i].targetWindowID = IntPtr.Zero;
						birdPool[i].curStage = AmbientBird.Stage.Leave;
					}
				}

				mailboxVisual.Update(deltaTime);
				base.Update(gameTime);
			}
		}


		const int natureSize = 25, animalSize = 32, birbSize = 12, mailboxSize = 12;
		const int natureSpriteCount = 21, animalSpriteCount = 9;

		Vector2 natureOrigin = new Vector2(12, 25);
		Vector2 animalOrigin = new Vector2(16, 32);

		int[] animIndicesPingPong = new int[] {
			0, 1, 2, 1
		};

		Rectangle MailNotifIcon = new Rectangle(72, 81, 13, 13);

		protected override void Draw(GameTime gameTime) {
			GraphicsDevice.Clear(Color.Transparent);

			//Z indexing the windows
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp);

			List<XPFWindow> windowsSorted = Windows.openWindows;

			float drawElapsedTime = (float)gameTime.TotalGameTime.TotalSeconds;
			// Wrapping time to one sine period leaves the sine unchanged but keeps the float
			// argument small as the session grows.
			float drawTimeMod2Pi = (float)(drawElapsedTime % (2*Math.PI));

			{
				int baseBedWidthWide = 450;

				StupidSimpleIMGUI.UI.Draw(spriteBatch, resourcePackLoader.natureSpritesheet, renderScale);

				bool mailbirdFlying = mailboxVisual.birb.curStage != MailboxVisual.MailBirb.Stage.Land;
				mailboxVisual.Draw(
					spriteBatch,
					renderScale,
					resourcePackLoader.natureSpritesheet,
					GetMailBox(),
					GetMailBirb(mailbirdFlying, drawElapsedTime),
					MailNotifIcon,
					drawElapsedTime
				);

				int scenesTotal = 0;

				// The loop counts down from maxWindows to 0. The first pass, at index maxWindows,
				// is the bottom bed, and every later pass is a real window, so windows are visited
				// in reverse list order.
				int maxWindows = Math.Min(windowsSorted.Count, maxBirdWindowZ * 4);
				for (int window = maxWindows; window >= 0; window--) {
					bool isBaseBedDisplay = window == maxWindows;

					IntPtr windowID = baseBedHandle;
					int windowWidth = baseBedWidthWide;
					Rectangle windowRect = new Rectangle(
						monitorArea.Width - windowWidth - 60,
						monitorArea.Height,
						windowWidth,
						20
					);

					if (!isBaseBedDisplay) {
						var targetWindow = windowsSorted[window];
						windowID = windowsSorted[window].XPFHandle;
						windowRect = new Rectangle(
							targetWindow.x,
							targetWindow.y,
							targetWindow.w,
							targetWindow.h
						);
					}

					// Seeding with the handle replays the same sequence every frame. A window
					// therefore keeps the same plant positions, sizes and sprites and its own sway
					// phase in randVal.
					FastRandom windowRandom = new FastRandom((int)windowID);
					var randVal = windowRandom.NextSingle(0, 100);

					// Plants stop 80 px short of the window's right edge and at most one sprite
					// past the unscaled back-buffer width. A window from 100 to 600 gets plants
					// from 125 up to before 520, spaced about 30 to 100 px apart.
					float bedMaxX = Math.Min(windowRect.Right - 80, graphics.PreferredBackBufferWidth/renderScale + (natureSize));

					for (int pos = windowRect.Left + natureSize; pos < bedMaxX;) {
						Vector2 blockPos = new Vector2(pos, windowRect.Top);

						float scale = windowRandom.NextSingle(1.5f, 2.4f);
						int spriteIndex = (int)windowRandom.NextSingle(0, natureSpriteCount);

						// The phase depends on the plant's offset along the window and on randVal,
						// so neighbouring plants sway out of step.
						float angle = (float)Math.Sin(drawTimeMod2Pi + (pos - windowRect.Left) + randVal) * 0.349066f;

						spriteBatch.Draw(
							resourcePackLoader.natureSpritesheet,
							blockPos*renderScale,
							null,
							GetNature(spriteIndex),
							natureOrigin,
							angle,
							Vector2.One * scale*renderScale,
							Color.White,
							SpriteEffects.None,
							0
						);

						scenesTotal++;
						pos += (int)windowRandom.NextSingle(30, 100);
					}

					//draw birds that have pooled on this window
					for (int i = 0; i < birdPool.Length; i++) {
						ref var bird = ref birdPool[i];
						if (bird.targetWindowID != windowID || bird.curStage == AmbientBird.Stage.END) continue;

						// The perch point is rebuilt from the current rectangle every frame, so
						// perched birds follow a moving window. A width of 500 with
						// windowXPercentLand 0.3 puts the bird at Left + 150.
						float birdX = windowRect.Left + (windowRect.Right - windowRect.Left)*bird.windowXPercentLand;
						bird.RunBird(
							new Vector2(birdX, windowRect.Top),
							drawElapsedTime,
							gameTime.ElapsedGameTime.Ticks / (float)TimeSpan.TicksPerSecond
						);

						var birdRect = GetBirb(bird.spriteIndex, bird.curStage != AmbientBird.Stage.Land, bird.startTime, drawElapsedTime);

						var birdFlip = bird.facingRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally;

						spriteBatch.Draw(
							resourcePackLoader.natureSpritesheet,
							bird.position*renderScale,
							null,
							birdRect,
							new Vector2(6, 12),
							0,
							Vector2.One*3*renderScale,
							Color.White,
							birdFlip,
							0
						);
					}

					// With an opaque blend and a transparent colour, this overwrites everything
					// drawn so far inside the window with transparent pixels. This window's own
					// plants and birds sit above its top edge through bottom-anchored origins, so
					// they survive. Decorations from windows drawn earlier are hidden where this
					// window overlaps them.
					spriteBatch.Draw(
						resourcePackLoader.natureSpritesheet,
						new Rectangle((int)(windowRect.Left*renderScale), (int)(windowRect.Top*renderScale), (int)((windowRect.Right - windowRect.Left)*renderScale), (int)((windowRect.Bottom - windowRect.Top)*renderScale)),
						Rectangle.Empty,
						Color.Transparent
					);
				}

				//draw birds that have not pooled, and are chasing after us:
				for (int i = 0; i < birdPool.Length; i++) {
					ref var bird = ref birdPool[i];
					// Update set detached birds to Leave, which ignores the position argument, so
					// they fly to their exit point and end.
					if (bird.targetWindowID != IntPtr.Zero || bird.curStage == AmbientBird.Stage.END) continue;

					//drawing loose birds on the take off / land off screen
					bird.RunBird(
						Vector2.Zero,
						drawElapsedTime,
						gameTime.ElapsedGameTime.Ticks / (float)TimeSpan.TicksPerSecond
					);

					var birdRect = GetBirb(bird.spriteIndex, bird.curStage != AmbientBird.Stage.Land, bird.startTime, drawElapsedTime);

					var birdFlip = bird.facingRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally;

					spriteBatch.Draw(
						resourcePackLoader.natureSpritesheet,
						bird.position*renderScale,
						null,
						birdRect,
						new Vector2(6, 12),
						0,
						Vector2.One*3*renderScale,
						Color.White,
						birdFlip,
						0
					);
				}

				spriteBatch.End();

				base.Draw(gameTime);
			}
		}

		protected override void OnExiting(object sender, System.EventArgs args) {
			saveData.WriteDataToFile();
			base.OnExiting(sender, args);
		}

		Rectangle GetNature(int index) {
			return new Rectangle(index * natureSize, 0, natureSize, natureSize);
		}

		Rectangle GetAnimal(int index) {
			return new Rectangle(index * animalSize, natureSize, animalSize, animalSize);
		}

		/// <summary>
		/// Perched birds use frame 3. Flying birds cycle through frames 0,1,2,1 at 12 frames per
		/// second for sprite 1 and 16 for the others, timed from the bird's own start. Sprite 2
		/// perched gives (36, 81, 12, 12); 0.3 s into flight at 16 fps gives 4.8 mod 4 = 0.8, which
		/// is frame 0.
		/// </summary>
		Rectangle GetBirb(int index, bool flying, float birbStartTime, float gameTime) {
			int frame = 3;

			if (flying) {
				float speed = index == 1 ? 12 : 16;
				frame = animIndicesPingPong[(int)(((gameTime - birbStartTime) * speed) % 4)];
			}

			return new Rectangle(frame * birbSize, 57 + birbSize * index, birbSize, birbSize);
		}

		Rectangle GetMailBirb(bool flying, float gameTime) {
			int frame = 3;

			if (flying) {
				float speed = 16;
				frame = animIndicesPingPong[(int)((gameTime * speed) % 4)];
			}

			int x = 48 + frame * birbSize;
			int y = 57;

			return new Rectangle(x, y, birbSize, birbSize);
		}

		Rectangle GetMailBox(bool hasMail = false) {
			int xOffset = hasMail ? 12 : 0;

			int x = 48 + xOffset;
			int y = 81;

			return new Rectangle(x, y, mailboxSize, mailboxSize);
		}
	}
}
