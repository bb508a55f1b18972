/*
 * Draws a mailbox and a bird sprite, and moves the bird through a wait, fly-in, land and leave
 * cycle that signals an unread letter. DeliverNewLetter sets the letter flag and calls the bird
 * in. Each frame, Update sends a landed bird off if no letter is pending, then moves it. While a
 * bird sits with a letter, Draw shows a pulsing notice, and a click on it calls ReadLetter.
 */
using MonoGame.Extended;
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace DesktopMeadow;

internal class MailboxVisual
{
	public Vector2 mailboxPosition;
	public Vector2 birdSittyPosition;
	public Vector2 birdLeavePosition;
	/// <summary>
	/// A mutable struct kept in a field, so writes to birb.curStage and calls to RunBird change the
	/// stored bird in place.
	/// </summary>
	public MailBirb birb;
	private bool HasNewLetter;
	public const float mailboxScale = 4.5f;
	public const float birdScale = 3.5f;

	public MailboxVisual(Vector2 _mailboxPos, Vector2 _birdSittyPos, Vector2 _birdLeavePos)
	{
		mailboxPosition = _mailboxPos;
		birdSittyPosition = _birdSittyPos;
		birdLeavePosition = _birdLeavePos;
		// The bird starts idle in WAIT at the leave spot and stays there until DeliverNewLetter or
		// SwoopIn calls it.
		birb = MailBirb.CreateBird(birdLeavePosition);
		HasNewLetter = false;
	}

	public void Update(float deltaTime)
	{
		// A bird that lands without a letter, as after SwoopIn or once the letter is read, is sent
		// off at once.
		if(birb.curStage == MailBirb.Stage.Land && !HasNewLetter)
		{
			birb.curStage = MailBirb.Stage.Leave;
		}
		birb.RunBird(birdSittyPosition, birdLeavePosition, deltaTime);
	}

	public void Draw(SpriteBatch spriteBatch, float renderScale, Texture2D natureSheet, Rectangle mailboxRectangle, Rectangle birdRectangle, Rectangle newLetterNotifRectangle, float gameTime)
	{
		spriteBatch.Draw(natureSheet, mailboxPosition * renderScale, null, mailboxRectangle, new Vector2(6f, 12f), 0f, Vector2.One * mailboxScale * renderScale, Color.White, SpriteEffects.FlipHorizontally, 0f);

		SpriteEffects birdEffects = birb.facingRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
		spriteBatch.Draw(natureSheet, birb.position * renderScale, null, birdRectangle, new Vector2(6f, 12f), 0f, Vector2.One * birdScale * renderScale, Color.White, birdEffects, 0f);

		if (birb.curStage == MailBirb.Stage.Land && HasNewLetter)
		{
			Vector2 notifPosition = birb.position - Vector2.UnitY * 40f - Vector2.UnitX * 7f;
			Vector2 notifOrigin = new Vector2(6f, 13f);
			// The scale pulses between 3 and 3.5, since the absolute sine times 0.5 adds 0 to 0.5
			// as gameTime advances.
			float notifScale = 3f + Math.Abs((float)Math.Sin(gameTime * 4f) * 0.5f);
			spriteBatch.Draw(natureSheet, notifPosition * renderScale, null, newLetterNotifRectangle, notifOrigin, 0f, Vector2.One * notifScale * renderScale, Color.White, SpriteEffects.None, 0f);

			Vector2 notifCorner = notifPosition - notifOrigin * 4f;
			RectangleF notifBounds = new RectangleF(notifCorner.X, notifCorner.Y, newLetterNotifRectangle.Width * 4, newLetterNotifRectangle.Height * 4);
			if (!StupidSimpleIMGUI.UI.IsMouseBlocked())
			{
				// ReadLetter clears HasNewLetter, so this block stops running and a held button
				// opens only one letter.
				if (Mouse.GetState().LeftButton == ButtonState.Pressed)
				{
					if (notifBounds.Contains((Point2)Mouse.GetState().Position))
					{
						ReadLetter();
					}
				}
			}
		}
	}

	public struct MailBirb
	{
		public Vector2 position;
		public Stage curStage;
		public bool facingRight;

		static MonoGame.Extended.FastRandom random = new();

		const float speed = 100.0f;

		public enum Stage
		{
			WAIT,
			FlyIn,
			Land,
			Leave
		}

		public static MailBirb CreateBird(Vector2 startPosition)
		{
			return new MailBirb
			{
				position = startPosition,
				curStage = Stage.WAIT
			};
		}
		/// <summary>
		/// FlyIn and Leave each step speed * deltaTime toward their target, e.g. 100 * 0.016 = 1.6
		/// units. Arrival switches to Land or WAIT, and Land pins the bird to the sit spot.
		/// </summary>
		public void RunBird(Vector2 sitTargetPos, Vector2 offscreenTargetPos, float deltaTime)
        {
			switch (curStage)
			{
				case Stage.WAIT:
					break;

				case Stage.FlyIn:

					bool reachedSitDestination;
					position = V2MoveTowards(position, sitTargetPos, speed * deltaTime, out reachedSitDestination);
					if (reachedSitDestination)
					{
						position = sitTargetPos;
						curStage = Stage.Land;
					}
					else
						facingRight = sitTargetPos.X > position.X;

					break;

				case Stage.Land:
					position = sitTargetPos;
					break;

				case Stage.Leave:
					bool reachedOffscreenDestination;
					position = V2MoveTowards(position, offscreenTargetPos, speed * deltaTime, out reachedOffscreenDestination);
					if (reachedOffscreenDestination)
						curStage = Stage.WAIT;
					else
						facingRight = offscreenTargetPos.X > position.X;


					break;


				default:
					break;
			}

		}

		Vector2 V2MoveTowards(Vector2 from, Vector2 to, float amount)
		{
			if (Vector2.Distance(to, from) < amount)
				return to;

			return from + (to - from).NormalizedCopy() * amount;
		}

		Vector2 V2MoveTowards(Vector2 from, Vector2 to, float amount, out bool reachedDestination)
		{
			reachedDestination = false;
			// Within one step of the target it snaps onto it and reports arrival, so the bird
			// never overshoots.
			if (Vector2.Distance(to, from) < amount)
			{
				reachedDestination = true;
				return to;
			}

			return from + (to - from).NormalizedCopy() * amount;
		}

	}

	/// <summary>
	/// Works from any stage, so a leaving bird turns back toward the mailbox.
	/// </summary>
	public void DeliverNewLetter()
    {
		HasNewLetter = true;

		birb.curStage = MailBirb.Stage.FlyIn;
	}

	/// <summary>
	/// Brings the bird by without changing HasNewLetter, so unless a letter is pending, Update
	/// sends it away once it lands.
	/// </summary>
	public void SwoopIn()
    {
		if (birb.curStage != MailBirb.Stage.Land)
			birb.curStage = MailBirb.Stage.FlyIn;
    }

	public void ReadLetter()
    {
		HasNewLetter = false;

		// The first letter ever read is a fixed welcome note, and the save flag keeps it to once.
		// The return skips fetching a posted letter.
		if (!SaveData.CheckVal<bool>(SaveData.HasGottenFirstLetter))
		{
			SaveData.SetVal<bool>(SaveData.HasGottenFirstLetter, true);
			// The letter is shown on its own thread because ShowLetter waits until the reader
			// dialog closes.
			new System.Threading.Thread(() =>
			{
				ExtraForms.ShowLetter(
					"Hi!\nI'm the developer. Welcome to your meadow! \n" +
					"I've sent you this letter via mail-bird. They deliver kind letters (written by real people just like you) between all the meadows, keeping us connected.\n" +
					"Try sending one of your own. Mouse over to the menu hiding in the bottom left of your desktop!\n-Robin");
			}).Start();
			return;
		}


		new System.Threading.Thread(() =>
		{
			ExtraForms.ShowLetter(PostalSystem.GetLetter());
		}).Start();
	}
}
