/*
 * Moves one decorative bird through a fly-in, perch and fly-off cycle over a desktop window.
 * CreateBird fills a fresh value with a random sprite, a start point just above a screen edge and
 * a random exit point above the screen. The owner then calls RunBird every frame with the current
 * perch point on the target window. RunBird moves the bird at a fixed pixel speed and advances its
 * stage until it reaches END.
 */
using System;

using Microsoft.Xna.Framework;

using MonoGame.Extended;

using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector2Extensions = MonoGame.Extended.Vector2Extensions;

namespace DesktopMeadow {
	/// <summary>
	/// END is the enum's first member, so a default-initialized bird (for example a new array slot)
	/// already counts as finished and free.
	/// </summary>
	struct AmbientBird {
		static FastRandom random = new FastRandom();

		public IntPtr targetWindowID; //the HWND
		public float startTime;
		public int spriteIndex;

		public Vector2 position;
		public float windowXPercentLand;

		float timeToLeave;

		public Stage curStage;
		public bool facingRight;

		const float speed = 100;

		const float sitDurationMin = 10, sitDurationMax = 45;

		Vector2 targetOffscreenPos;


		public static AmbientBird CreateBird(int screenWidth, float curTime, IntPtr windowTarget) {
			AmbientBird bird = default(AmbientBird);

			bird.targetWindowID = windowTarget;
			bird.startTime = curTime;
			bird.spriteIndex = (int)random.NextSingle(0, 3);

			float xspawn = random.NextSingle(-20, 20);
			// Half the time the bird starts near the left edge, otherwise mirrored near the right:
			// with width 1920 and xspawn 5 it starts at 5 or 1915.
			bird.position.X = random.NextSingle(0, 1) > 0.5f ? xspawn : screenWidth - xspawn;
			bird.position.Y = -20;
			bird.windowXPercentLand = random.NextSingle(0, 1);

			bird.curStage = Stage.FlyIn;

			bird.timeToLeave = -1;

			bird.targetOffscreenPos = new Vector2(random.NextSingle(-50, screenWidth + 50), -100);

			return bird;
		}

		public void RunBird(Vector2 windowCalculatedPos, float curTime, float deltaTime) {
			switch (curStage) {
			default: //Stage.END
				return;

			case Stage.FlyIn:
				position = V2MoveTowards(position, windowCalculatedPos, speed * deltaTime, out bool reached);

				if (reached) {
					position = windowCalculatedPos;
					timeToLeave = curTime + random.NextSingle(sitDurationMin, sitDurationMax);
					curStage = Stage.Land;
				} else {
					facingRight = windowCalculatedPos.X > position.X;
				}
				break;

			case Stage.Land:
				position = windowCalculatedPos;

				if (curTime > timeToLeave) {
					curStage = Stage.Leave;
				}
				break;

			case Stage.Leave:
				position = V2MoveTowards(position, targetOffscreenPos, speed * deltaTime, out bool reachdest);

				if (reachdest) {
					curStage = Stage.END;
				} else {
					facingRight = targetOffscreenPos.X > position.X;
				}
				break;
			}
		}

		Vector2 V2MoveTowards(Vector2 from, Vector2 to, float amount) {
			// Snapping when closer than one step stops the bird overshooting and jittering around
			// its target: from (0,0) to (3,4), an amount of 10 returns (3,4) and an amount of 2
			// returns (1.2,1.6).
			if (Vector2.Distance(to, from) < amount) {
				return to;
			}

			return from + Vector2Extensions.NormalizedCopy(to - from) * amount;
		}

		Vector2 V2MoveTowards(Vector2 from, Vector2 to, float amount, out bool reachedDestination) {
			reachedDestination = false;
			if (Vector2.Distance(to, from) < amount) {
				reachedDestination = true;
				return to;
			}

			return from + Vector2Extensions.NormalizedCopy(to - from) * amount;
		}
		public enum Stage {
			END,
			FlyIn,
			Land,
			Leave
		}
	}
}
