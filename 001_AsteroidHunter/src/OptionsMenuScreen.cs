/*
 * Builds the options menu for an asteroid game and keeps its settings in one static OptionsData
 * object, which the rest of the program reaches through static properties. Selecting an entry
 * cycles or toggles a setting in that object and then rebuilds the entry captions. Highlighting an
 * entry sets a button-icon hint that Draw renders near the bottom of the title-safe area. The
 * color entries open a chooser screen that reads and writes colors in the same object. Load and
 * Save move that object to and from XML through the storage component, and closing the screen
 * saves it. A separate small class, ControlMiniMenu, keeps its own three-row control choice and
 * caption strings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using System.IO;
using GameStateManagement;
using System.Diagnostics;
using XNAUtils;
using XNAUtils.StorageComponent;
using XNAUtils.TextIcons;


namespace AsteroidHunter {
	public class OptionsMenuScreen : MenuScreen {

		// Private data
		private static readonly int version = 8;
		/// <summary>
		/// Shared default settings used until LoadOptions replaces the whole object with the
		/// deserialized one.
		/// </summary>
		private static OptionsData data = new OptionsData { version = version, invertY = Choice.NO };

		private MenuEntry thumbControlMenuEntry;
		private MenuEntry triggerControlMenuEntry;
		private MenuEntry invertYMenuEntry;
		private MenuEntry menuMusicVolumeEntry;
		private MenuEntry setColorsEntry;
		private MenuEntry resetColorsEntry;

		Texture2D btnA;
		Texture2D btnB;
		/// <summary>
		/// ButtonA keeps the default value 0 and ButtonB is 1, the same positions btnA and btnB
		/// take in the texture array given to the Renderer in LoadContent.
		/// </summary>
		readonly int ButtonA;
		readonly int ButtonB = 1;

		/// <summary>
		/// Hint shown under the menu; it starts empty and is replaced by whichever Highlighted
		/// handler ran last.
		/// </summary>
		TextWithIcons usageText = TextWithIcons.Nil;
		Renderer usageRenderer;

		// Properties
		public static OptionsData Options {
			// Returns the shared object itself rather than a copy, since callers such as the color
			// chooser handler assign fields through it and those writes must persist, so
			// OptionsData has to be a class.
			get { return data; }
		}

		public static ThumbControlSchemes thumbControl {
			get { return data.thumbControl; }
			set { data.thumbControl = value; }
		}

		public static TriggerControlSchemes triggerControl {
			get { return data.triggerControl; }
			set { data.triggerControl = value; }
		}

		public static Choice invertY {
			get { return data.invertY; }
			set { data.invertY = value; }
		}

		public static int HighestLevel {
			get { return data.highestLevel; }
			set { data.highestLevel = value; }
		}

		public static float MenuMusicVolume {
			get { return data.menuMusicVolume; }
			set { data.menuMusicVolume = value; }
		}

		public static Color StaticAsteroidColor {
			get { return data.staticAsteroidColor; }
			set { data.staticAsteroidColor = value; }
		}

		public static Color BigAsteroidColor {
			get { return data.bigAsteroidColor; }
			set { data.bigAsteroidColor = value; }
		}

		public static Color SmallAsteroidColor {
			get { return data.smallAsteroidColor; }
			set { data.smallAsteroidColor = value; }
		}


		public OptionsMenuScreen() : base("Options") {
			// Create our menu entries.
			thumbControlMenuEntry = new MenuEntry(String.Empty);
			triggerControlMenuEntry = new MenuEntry(String.Empty);
			invertYMenuEntry = new MenuEntry(String.Empty);
			menuMusicVolumeEntry = new MenuEntry(String.Empty);
			setColorsEntry = new MenuEntry("Set colors");
			resetColorsEntry = new MenuEntry("Reset colors");
			SetMenuEntryText();

			MenuEntry backMenuEntry = new MenuEntry("Back");

			// Hook up menu event handlers.
			thumbControlMenuEntry.Selected += ControlMenuEntrySelected;
			thumbControlMenuEntry.Highlighted += thumbControlMenuEntry_Highlighted;
			triggerControlMenuEntry.Selected += triggerControlMenuEntry_Selected;
			triggerControlMenuEntry.Highlighted += triggerControlMenuEntry_Highlighted;
			invertYMenuEntry.Selected += invertYMenuEntry_Selected;
			invertYMenuEntry.Highlighted += invertYMenuEntry_Highlighted;
			menuMusicVolumeEntry.Selected += menuMusicVolume_Selected;
			menuMusicVolumeEntry.Highlighted += menuMusicVolumeEntry_Highlighted;
			setColorsEntry.Selected += setColorsEntry_Selected;
			setColorsEntry.Highlighted += setColorsEntry_Highlighted;
			resetColorsEntry.Selected += resetColorsEntry_Selected;
			resetColorsEntry.Highlighted += resetColorsEntry_Highlighted;
			backMenuEntry.Selected += OnCancel;
			backMenuEntry.Highlighted += backMenuEntry_Highlighted;

			// Add entries to the menu.
			MenuEntries.Add(thumbControlMenuEntry);
			MenuEntries.Add(triggerControlMenuEntry);
			MenuEntries.Add(invertYMenuEntry);
			MenuEntries.Add(menuMusicVolumeEntry);
			MenuEntries.Add(setColorsEntry);
			MenuEntries.Add(resetColorsEntry);
			MenuEntries.Add(backMenuEntry);
		}

		public override void LoadContent() {
			base.LoadContent();
			ContentManager Content = ScreenManager.Game.Content;

			btnA = Content.Load<Texture2D>("xboxControllerButtonA");
			btnB = Content.Load<Texture2D>("xboxControllerButtonB");
			Texture2D[] t = { btnA, btnB };
			float[] s = { 1.0f, 1.0f };
			// Both icons are drawn at scale 1.0.
			usageRenderer = new Renderer(t, s, ScreenManager.Font, 15, -5);
		}

		void SetMenuEntryText() {
			string id;

			// An enum value outside the known schemes shows as INVALID rather than throwing.
			switch (thumbControl) {
				case ThumbControlSchemes.LEFT_THUMB_AIMS:
					id = "Left thumb";
					break;

				case ThumbControlSchemes.RIGHT_THUMB_AIMS:
					id = "Right thumb";
					break;

				default:
					id = "INVALID";
					break;
			}
			thumbControlMenuEntry.Text = "Aim with: " + id;

			switch (triggerControl) {
				case TriggerControlSchemes.TRIGGER_THRUST:
					id = "Forward thrust";
					break;

				case TriggerControlSchemes.TRIGGER_VERTICAL:
					id = "Vertical thrust";
					break;

				default:
					id = "INVALID";
					break;
			}
			triggerControlMenuEntry.Text = "Triggers: " + id;

			switch (invertY) {
				case Choice.NONE:
					id = "Player's default";
					break;

				case Choice.NO:
					id = "No";
					break;

				case Choice.YES:
					id = "Yes";
					break;

				default:
					id = "INVALID";
					break;
			}
			invertYMenuEntry.Text = "Invert Y axis: " + id;

			// The volume is stored as a fraction and shown as a whole percent, so 0.875 displays
			// as roughly 88%.
			menuMusicVolumeEntry.Text = String.Format("Menu music: {0:F0}%", MenuMusicVolume * 100);
		}

		void ControlMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
			// Steps to the next scheme and wraps to the first one once the count marker LAST is
			// reached.
			thumbControl = (ThumbControlSchemes)(((int)thumbControl) + 1);
			if (thumbControl >= ThumbControlSchemes.LAST) {
				// The literal 0 converts implicitly to the enum and selects its first scheme.
				thumbControl = 0;
			}
			SetMenuEntryText();
		}

		void triggerControlMenuEntry_Selected(object sender, PlayerIndexEventArgs e) {
			// Cycles the same way, wrapping at LAST.
			triggerControl = (TriggerControlSchemes)(((int)triggerControl) + 1);
			if (triggerControl >= TriggerControlSchemes.LAST) {
				triggerControl = 0;
			}
			SetMenuEntryText();
		}

		/// <summary>
		/// Any press leaves the value at NO or YES; NONE is only ever turned into NO, never
		/// selected again.
		/// </summary>
		void invertYMenuEntry_Selected(object sender, PlayerIndexEventArgs e) {
			switch (invertY) {
				case Choice.NONE:
					invertY = Choice.NO;
					break;

				case Choice.YES:
					invertY = Choice.NO;
					break;

				case Choice.NO:
					invertY = Choice.YES;
					break;
			}
			SetMenuEntryText();
		}

		void menuMusicVolume_Selected(object sender, PlayerIndexEventArgs e) {
			float vol = MenuMusicVolume;
			// Each press lowers the volume by 12.5 percent, 0.125, so starting from 1.0 it goes
			// 0.875, 0.75 and on down to 0.0.
			vol -= 12.5f / 100;
			if (vol < 0) {
				// The next press after 0.0 would give -0.125, so the volume wraps back to full
				// instead of going negative.
				vol = 1.0f;
			}
			MenuMusicVolume = vol;
			// Applied to the screen manager right away so the change is audible while still in the
			// menu.
			ScreenManager.MusicVolumeFactor = vol;
			SetMenuEntryText();
		}

		void setColorsEntry_Selected(object sender, PlayerIndexEventArgs e) {
			ColorChooserScreen colorsScreen = new ColorChooserScreen(
				item => {
					switch ((KeyColor)item) {
						case KeyColor.STATIC_ASTEROID:
							return StaticAsteroidColor;

						case KeyColor.BIG_ASTEROID:
							return BigAsteroidColor;

						case KeyColor.SMALL_ASTEROID:
							return SmallAsteroidColor;

						case KeyColor.PICKUP_FULLSHIELD:
							return Options.fullShieldColor;

						case KeyColor.PICKUP_FASTLOADER:
							return Options.fastCoolDownColor;

						case KeyColor.PICKUP_FASTBULLET:
							return Options.fastFireballColor;

						case KeyColor.PICKUP_MULTIFIRE:
							return Options.multipleFireColor;

						case KeyColor.PICKUP_LARGEBULLET:
							return Options.largeFireballColor;

						case KeyColor.PICKUP_MISSILES:
							return Options.missileColor;

						default:
							return Color.White;
					}
				}
			);
			// Nine names, listed in the same order as the nine KeyColor cases in the switches
			// above and below; keep the two aligned when adding a color.
			colorsScreen.ItemNames = new string[] {
				"Static asteroids",
				"Big asteroids",
				"Small asteroids",
				"Full repair",
				"High firerate",
				"Fast bullets",
				"Multiple bullets",
				"Large bullets",
				"Missiles"
			};
			// Writes the picked color back into the shared options; an item outside the listed
			// cases is ignored.
			colorsScreen.ColorChosen += (color, item) => {
				switch ((KeyColor)item) {
					case KeyColor.STATIC_ASTEROID:
						StaticAsteroidColor = color;
						break;

					case KeyColor.BIG_ASTEROID:
						BigAsteroidColor = color;
						break;

					case KeyColor.SMALL_ASTEROID:
						SmallAsteroidColor = color;
						break;

					case KeyColor.PICKUP_FULLSHIELD:
						Options.fullShieldColor = color;
						break;

					case KeyColor.PICKUP_FASTLOADER:
						Options.fastCoolDownColor = color;
						break;

					case KeyColor.PICKUP_FASTBULLET:
						Options.fastFireballColor = color;
						break;

					case KeyColor.PICKUP_MULTIFIRE:
						Options.multipleFireColor = color;
						break;

					case KeyColor.PICKUP_LARGEBULLET:
						Options.largeFireballColor = color;
						break;
					
					case KeyColor.PICKUP_MISSILES:
						Options.missileColor = color;
						break;
				}
			};
			// The chooser is pushed for the same player that controls this screen.
			ScreenManager.AddScreen(colorsScreen, ControllingPlayer);
		}

		void resetColorsEntry_Selected(object sender, PlayerIndexEventArgs e) {
			// Resets the colors on the shared object; no caption needs rebuilding because the menu
			// text shows no colors.
			data.SetDefaultColors();
		}

		void backMenuEntry_Highlighted(object sender, PlayerIndexEventArgs e) {
			// The Back entry shows both the A and B icons before its label, since either button
			// leaves the menu.
			usageText = TextWithIcons.NewIcon(ButtonA, TextWithIcons.NewIcon(ButtonB, TextWithIcons.NewString(" Back", TextWithIcons.Nil)));

		}

		void setColorsEntry_Highlighted(object sender, PlayerIndexEventArgs e) {
			usageText = TextWithIcons.NewIcon(ButtonB, TextWithIcons.NewString(" Back ",
				TextWithIcons.NewIcon(ButtonA, TextWithIcons.NewString(" Set important in-game colors", TextWithIcons.Nil))));
		}

		void resetColorsEntry_Highlighted(object sender, PlayerIndexEventArgs e) {
			usageText = TextWithIcons.NewIcon(ButtonB, TextWithIcons.NewString(" Back ",
				TextWithIcons.NewIcon(ButtonA, TextWithIcons.NewString(" Reset colors to default values", TextWithIcons.Nil))));
		}

		void menuMusicVolumeEntry_Highlighted(object sender, PlayerIndexEventArgs e) {
			usageText = TextWithIcons.NewIcon(ButtonB, TextWithIcons.NewString(" Back ",
				TextWithIcons.NewIcon(ButtonA, TextWithIcons.NewString(" Change background music volume", TextWithIcons.Nil))));
		}

		void difficultyMenuEntry_Highlighted(object sender, PlayerIndexEventArgs e) {
			usageText = TextWithIcons.NewIcon(ButtonB, TextWithIcons.NewString(" Back ",
				TextWithIcons.NewIcon(ButtonA, TextWithIcons.NewString(" Change difficulty level", TextWithIcons.Nil))));
		}

		void invertYMenuEntry_Highlighted(object sender, PlayerIndexEventArgs e) {
			usageText = TextWithIcons.NewIcon(ButtonB, TextWithIcons.NewString(" Back ",
				TextWithIcons.NewIcon(ButtonA, TextWithIcons.NewString(" Toggle Y axis inversion", TextWithIcons.Nil))));
		}

		void triggerControlMenuEntry_Highlighted(object sender, PlayerIndexEventArgs e) {
			usageText = TextWithIcons.NewIcon(ButtonB, TextWithIcons.NewString(" Back ",
				TextWithIcons.NewIcon(ButtonA, TextWithIcons.NewString(" Change triggers controls", TextWithIcons.Nil))));
		}

		void thumbControlMenuEntry_Highlighted(object sender, PlayerIndexEventArgs e) {
			usageText = TextWithIcons.NewIcon(ButtonB, TextWithIcons.NewString(" Back ",
				TextWithIcons.NewIcon(ButtonA, TextWithIcons.NewString(" Change thumb stick controls", TextWithIcons.Nil))));
		}

		/// <summary>
		/// Draws the menu and the usage hint of the highlighted entry.
		/// </summary>
		public override void Draw(GameTime gameTime) {
			// Draw the menu
			base.Draw(gameTime);

			Rectangle safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

			// TransitionAlpha is scaled to 0 to 1 and multiplied into white, so the hint fades in
			// and out with the screen transition.
			Color color = Color.White * (TransitionAlpha / 255f);
			// The hint's top-left corner sits 48 pixels above the bottom of the title-safe area,
			// at its left edge.
			Vector2 usageLoc = new Vector2(safeArea.Left, safeArea.Bottom - 48);
			spriteBatch.Begin();
			// Drawn at three quarters of the renderer's normal scale.
			usageRenderer.Render(spriteBatch, .75f, color, usageLoc, usageText);
			spriteBatch.End();
		}

		public override void OnRemoveScreen() {
			base.OnRemoveScreen();
			// Save any changed properties when the screen is closed.

			GameStateManagementGame game = ScreenManager.Game as GameStateManagementGame;
			// Without user storage enabled, changes stay in memory only and are lost when the
			// program ends.
			if (game.StorageComponent.IsUserStorageEnabled) {
				Save(game.StorageComponent);
			}
		}

		public override void OnScreenAdded() {
			base.OnScreenAdded();
			// When the screen is added, set our menu entries' text
			SetMenuEntryText();
		}

		/// <summary>
		/// Opens the options file for reading, passes the stream to LoadOptions, and hands
		/// onCompleted through to the storage component.
		/// </summary>
		public static void Load(StorageComponent storage, Action onCompleted) {
			storage.DoUserStorageIO(
				"options", "options",
				FileMode.Open,
				LoadOptions,
				onCompleted,
				exc => {
					// A missing file is expected before the first save and is passed over
					// silently; any other failure shows an error box.
					if (!(exc is FileNotFoundException)) {
						try {
							Guide.BeginShowMessageBox(
								"Error",
								"Failed to load options",
								new String[] { "OK" }, 0,
								MessageBoxIcon.Error,
								res => { }, null
							);
						} catch (GuideAlreadyVisibleException) { }
					}
				}
			);
		}

		public static void Save(StorageComponent storage) {
			storage.DoUserStorageIO(
				"options", "options",
				FileMode.OpenOrCreate,
				SaveOptions,
				() => { },
				exc => {
					try {
						Guide.BeginShowMessageBox(
							"Error",
							"Failed to save options",
							new string[] { "OK" }, 0,
							MessageBoxIcon.Error,
							res => { }, null
						);
					} catch (GuideAlreadyVisibleException) { }
				}
			);
		}

		public static void LoadOptions(FileStream stream) {
			try {
				XmlSerializer xml = new XmlSerializer(typeof(OptionsData));
				// The shared object is replaced only after Deserialize returns, so a failed read
				// leaves the previous settings in place.
				data = (OptionsData)xml.Deserialize(stream);
				// Older data is stamped with the current version, so the next save writes it out as
				// this version; data from a newer build keeps its version and is not saved over.
				if (data.version < version) {
					data.version = version;
				}
				// A stored NONE is turned into NO, matching what the invert-Y entry itself would
				// produce.
				if (data.invertY == Choice.NONE) {
					data.invertY = Choice.NO;
				}
				// The highest level is floored at 5, so a file holding 2 loads as 5.
				if (data.highestLevel < 5) {
					data.highestLevel = 5;
				}
				Trace.WriteLine("Options data loaded.");
			} catch (Exception exc) {
				Trace.WriteLine("Failed to load options data: " + exc.Message);
				// Rethrown after logging so the storage component's error handler, which shows the
				// message box, still sees the failure.
				throw;
			} finally {
				// The stream is closed here on every path, success or failure.
				stream.Close();
			}
		}

		public static void SaveOptions(FileStream stream) {
			try {
				// Data from this version or an older one is written out as this version; data from
				// a newer version is left unsaved.
				if(data.version <= version) {
					data.version = version;
					// Truncating first stops a shorter XML document from leaving the tail of the
					// old file behind it.
					stream.SetLength(0);
					XmlSerializer xml = new XmlSerializer(typeof(OptionsData));
					xml.Serialize(stream, data);
					Trace.WriteLine("Options data saved.");
				}
				else {
					Trace.WriteLine("Options data loaded from a newer version. Options not saved.");
				}
			} catch (Exception exc) {
				Trace.WriteLine("Failed to save options data: " + exc.Message);
				throw;
			} finally {
				stream.Close();
			}
		}
	}

	/// <summary>
	/// Small three-row menu that holds its own copy of the thumb, trigger and invert-Y choices
	/// instead of the shared options.
	/// </summary>
	class ControlMiniMenu {
		// Public data
		public float Left;
		public float Top;
		public ThumbControlSchemes thumbs;
		public TriggerControlSchemes triggers;
		public bool invertY;
		/// <summary>
		/// Index of the highlighted row, kept in the range 0 to 2 by Next and Previous.
		/// </summary>
		public int current;

		// Private data
		string thumbsEntry = String.Empty;
		string triggersEntry = String.Empty;
		string invertYEntry = String.Empty;

		// Constructor
		public ControlMiniMenu() {
			// Builds the captions from the field defaults; after changing the public fields
			// directly, call SetEntryText again, because Draw only uses the cached strings.
			SetEntryText();
		}

		// Public methods

		public void Next() {
			current = current + 1;
			current %= 3;
		}

		public void Previous() {
			// Adding 2 modulo 3 steps back one row without going negative: 0 becomes 2, and 1
			// becomes 0.
			current = current + 2;
			current %= 3;
		}

		public void Activate() {
			switch (current) {
				case 0:
					// Any thumb value other than left-aims, including an unknown one, switches to
					// left-aims.
					if(thumbs == ThumbControlSchemes.LEFT_THUMB_AIMS) {
						thumbs = ThumbControlSchemes.RIGHT_THUMB_AIMS;
					}
					else {
						thumbs = ThumbControlSchemes.LEFT_THUMB_AIMS;
					}
					break;

				case 1:
					if (triggers == TriggerControlSchemes.TRIGGER_THRUST) {
						triggers = TriggerControlSchemes.TRIGGER_VERTICAL;
					}
					else {
						triggers = TriggerControlSchemes.TRIGGER_THRUST;
					}
					break;

				case 2:
					invertY = !invertY;
					break;
			}
			SetEntryText();
		}

		public void Draw(SpriteFont font, SpriteBatch batch) {
			// The height of a single glyph serves as the line height; the rows sit 3, 4.5 and 6
			// lines below Top.
			Vector2 size = font.MeasureString("T");
			// The row matching current is drawn yellow and the others white.
			batch.DrawString(font, thumbsEntry, new Vector2(Left, Top + 3 * size.Y), current == 0? Color.Yellow : Color.White);
			batch.DrawString(font, triggersEntry, new Vector2(Left, Top + 4.5f * size.Y), current == 1 ? Color.Yellow : Color.White);
			batch.DrawString(font, invertYEntry, new Vector2(Left, Top + 6 * size.Y), current == 2 ? Color.Yellow : Color.White);
		}

		public void SetEntryText() {
			switch (thumbs) {
				case ThumbControlSchemes.LEFT_THUMB_AIMS:
					thumbsEntry = "Aim with left stick";
					break;

				// Any value other than left-aims, including an invalid one, is labelled as right
				// stick.
				default:
					thumbsEntry = "Aim with right stick";
					break;
			}

			switch (triggers) {
				case TriggerControlSchemes.TRIGGER_THRUST:
					triggersEntry = "Forward thrust on triggers";
					break;

				default:
					triggersEntry = "Vertical thrust on triggers";
					break;
			}

			if(invertY == true) {
				invertYEntry = "Invert Y axis";
			}
			else {
				invertYEntry = "Normal Y axis";
			}
		}
	}
}
