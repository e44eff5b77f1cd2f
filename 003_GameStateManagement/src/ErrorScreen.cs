/*
 * Shows a fatal-error screen for an exception. The public constructor passes the executing
 * assembly's full name, the exception's full type name and its stack trace to the private
 * constructor, which shortens them. LoadContent must run before Draw, because Draw needs the font
 * and SpriteBatch it creates. Draw writes a header in full-size rows inside the title-safe area,
 * with the trace at 0.4 scale below it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Linq;
using System.Reflection;

namespace GameStateManagement
{
	// ErrorScreen renders through a SpriteBatch with a compact message format.
	// Any characters missing from the font are rendered as '?'s.
	internal class ErrorScreen : GameScreen
	{
		private Exception exception;
		private string softwareVersion;
		private string exceptionType;
		private string extra;
		private List<string> stackTrace = new List<string>();
		private SpriteBatch textRender;
		private SpriteFont font;
		private ContentManager content;

		private ErrorScreen(string version, string type, string trace)
		{
			this.softwareVersion = version;
			this.exceptionType = type;
			// Reduce verbosity of stack trace: make it include only call site and function name.
			foreach( string line in trace.Replace( "\r", "" ).Split( '\n' ) )
			{
				var firstBrace = 0;
				while( firstBrace < line.Length && line[firstBrace] != ')' )
					firstBrace++;
				var lastColon = line.Length - 1;
				while( lastColon >= 0 && line[lastColon] != ':' )
					lastColon--;
				if( firstBrace >= line.Length || lastColon < 0 )
					stackTrace.Add( line );
				else
					stackTrace.Add( line.Substring( 0, firstBrace + 1 ) + line.Substring( lastColon ) );
			}
			{ // Exception: ".*" -> type name only
				// "System.IO.IOException" becomes "IOException".
				var split = type.Split('.');
				if( split.Any() ) exceptionType = split[split.Length - 1];
			}
		}

		public ErrorScreen(Exception ex) : this(Assembly.GetExecutingAssembly().FullName,
			(ex.GetType()).FullName, ex.StackTrace)
		{
			exception = ex;
		}

		public override void HandleInput(InputState input)
		{
			PlayerIndex playerIndex;
			// Passing null as the controlling player accepts these presses from any player, and
			// any one of them exits the whole game, not just this screen.
			if (input.IsNewKeyPress(Keys.Escape, null, out playerIndex)
			 || input.IsNewButtonPress(Buttons.A, null, out playerIndex)
			 || input.IsNewButtonPress(Buttons.Back, null, out playerIndex))
				ScreenManager.Game.Exit();
		}

		public override void LoadContent()
		{
			base.LoadContent();
			// Reusing an existing manager lets LoadContent run again without creating a second
			// one.
			if( content == null )
			{
				content = new ContentManager(ScreenManager.Game.Services, "Content");
			}
			textRender = new SpriteBatch(ScreenManager.GraphicsDevice);
			font = content.Load<SpriteFont>("gamefont");
		}

		private void DrawString(string s, Vector2 pos, float scale)
		{
			var safeString = new StringBuilder();
			foreach( char c in s )
			{
				if( font.Characters.Contains(c) )
					safeString.Append(c);
				else
					safeString.Append('?');
			}
			textRender.DrawString(font, safeString, pos, Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}

		private void DrawString(string s, Vector2 pos)
		{
			DrawString(s, pos, 1f);
		}

		public override void Draw(GameTime gameTime)
		{
			var posx = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Left;
			var posy = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Top;
			// The height of "T" serves as the row height for every full-size row.
			var linesize = font.MeasureString("T").Y;
			GetLinePos linepos = lineno =>
				new Vector2(posx, posy + linesize * lineno);

			textRender.Begin();
			DrawString("A fatal error occurred.", linepos(1));
			DrawString(string.Format("Version: {0}", softwareVersion), linepos(2));
			DrawString(string.Format("Exception: {0}", exceptionType), linepos(3));
			// Rows 1 to 3 are fixed, and the optional Format row moves the trace start down by one
			// row.
			int lineStart = 4;
			if (extra != null)
			{
				DrawString(string.Format("Format: {0}", extra), linepos(lineStart));
				lineStart += 1;
			}

			var traceScale = 0.4f;
			var traceLinesize = linesize * traceScale;
			// Trace rows start below lineStart full rows and step by 0.4 of a row: with a 20-pixel
			// row and lineStart 4, trace row 2 sits at posy + 80 + 16.
			linepos = lineno => 
				new Vector2(posx, posy + linesize * lineStart + traceLinesize * lineno);

			var index = 0;
			foreach( string line in stackTrace )
			{
				DrawString(line, linepos(index), traceScale);
				index++;
			}

			textRender.End();

			base.Draw(gameTime);
		}
	}

	internal delegate Vector2 GetLinePos(int lineno);
}
