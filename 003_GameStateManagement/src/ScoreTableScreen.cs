/*
 * Keeps a per-category high-score table, reads and writes it as XML through the storage
 * component's title storage, and draws the currently chosen category with the shoulder buttons
 * cycling between categories. AddScore, loading, saving and drawing all lock the shared score
 * table, since loading can swap in a whole new table. Loaded files are accepted only when their
 * version is at least the current one and their category names match the constructor's exactly.
 * LoadContent must run before Draw, because Draw uses the icon renderer it creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAUtils.StorageComponent;
using XNAUtils.TextIcons;
using System.Diagnostics;

namespace GameStateManagement
{
	public class ScoreTableScreen : MenuScreen
	{
		public event Action ScoresLoaded;

		/// <summary>
		/// New tables are stamped with the current version so that SaveScores, which writes only
		/// when the stored version is not above it, accepts them.
		/// </summary>
		private ScoreTable scoreTable = new ScoreTable { scoresVersion = ScoreTable.version };
		private int category = 0;
		private int maxNumShowed = 10;
		private TextWithIcons[] categories;
		private Renderer textRenderer;
		private int? activeRank = null;
		private int? activeRankCategory = null;

        public ScoreTableScreen(string firstCategory, params string[] categories)
            : base("Highscores")
		{
			this.scoreTable.categories.Add(firstCategory);
			this.scoreTable.categories.AddRange(categories);
			// One score list per category, in the same order, so scores[i] belongs to
			// categories[i].
			this.scoreTable.scores.Add(new List<ScoreData>());
			foreach (string category in categories)
				this.scoreTable.scores.Add(new List<ScoreData>());

			this.UpdateCategoryTitles();
		}

		private void UpdateCategoryTitles()
		{
			// With a single category there is no header to show and no switching to do, so
			// categories stays null and both Draw and HandleInput skip that part.
			if (scoreTable.scores.Count <= 1)
			{
				categories = null;
				return;
			}
			// Each title is padded with spaces and placed between icon 0 and icon 1, the order in
			// which LoadContent hands the left and right shoulder textures to the renderer.
			categories = scoreTable.categories.Select(
				title =>
					TextWithIcons.NewIcon(0, TextWithIcons.NewString(
						string.Format(" {0} ", title), TextWithIcons.NewIcon(1, TextWithIcons.Nil)))).ToArray();
		}

		public void	Load(StorageComponent storage)
		{
			// A missing file goes to HandleScoreFileNotFound; the empty action is passed for the
			// storage component's other callback.
			storage.DoTitleStorageIO(
				"scores", FileMode.Open,
				LoadScores,
				() => { },
				HandleScoreFileNotFound);
		}

		public void Save(StorageComponent storage)
		{
			storage.DoTitleStorageIO(
				"scores", FileMode.Create,
				SaveScores,
				() => { },
				exc => { });
		}

		public override void LoadContent()
		{
			base.LoadContent();
			// load the xbox icons
			ContentManager content = ScreenManager.Game.Content;
			Texture2D leftIcon = content.Load<Texture2D>("xboxControllerLeftShoulder");
			Texture2D rightIcon = content.Load<Texture2D>("xboxControllerRightShoulder");
			var icons = new[] { leftIcon, rightIcon };
			var scales = new[] { 2f, 2f };
			this.textRenderer = new Renderer(icons, scales, ScreenManager.Font, 15, -5);
		}

		/// <summary>
		/// Returns the 0-based rank of the new score: it goes after every score greater than or
		/// equal to it, so ties keep older entries first. With scores 500, 300, 300, adding 300
		/// gives rank 3. A list longer than maxNumShowed is first cut back to that length.
		/// </summary>
		public int AddScore(int category, string playerName, int score)
		{
			int rank = 0;
			lock (this.scoreTable)
			{
				var scores = this.scoreTable.scores[category];
				if (scores.Count > maxNumShowed)
				{
					scores = scores.Take(maxNumShowed).ToList();
					this.scoreTable.scores[category] = scores;
				}
				while (rank < scores.Count && scores[rank].Score >= score)
					rank++;
				scores.Insert(rank, new ScoreData { PlayerName = playerName, Score = score });
			}
			return rank;		
		}

		public void SetActiveRank(int category, int rank)
		{
			// Also switches the displayed category, so the highlighted row is visible right away.
			this.activeRank = rank;
			this.activeRankCategory = category;
			this.category = category;
		}

		public void ClearActiveRank()
		{
			this.activeRank = null;
			this.activeRankCategory = null;
		}

		private void LoadScores(System.IO.FileStream stream)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ScoreTable));
				var scoreTable = (ScoreTable)serializer.Deserialize(stream);
				if (scoreTable.scoresVersion >= ScoreTable.version)
				{
					// Each list is ordered with ScoreDataComparer and trimmed to maxNumShowed
					// before it can replace the live table.
					foreach (List<ScoreData> scores in scoreTable.scores)
					{
						scores.Sort(new ScoreDataComparer());
						if (scores.Count > maxNumShowed)
							scores.RemoveRange(maxNumShowed, scores.Count - maxNumShowed);
					}
					if (scoreTable.categories.Count == this.scoreTable.categories.Count)
					{
						lock (this.scoreTable)
						{
							bool categoryMatch = true;
							for (int i = 0; categoryMatch && i < scoreTable.categories.Count; i++)
								categoryMatch &= scoreTable.categories[i] == this.scoreTable.categories[i];
							if (categoryMatch)
							{
								// The whole table is replaced under the lock, and the titles are
								// rebuilt from the loaded category names.
								this.scoreTable = scoreTable;
								UpdateCategoryTitles();
								if (ScoresLoaded != null)
									ScoresLoaded();
								Trace.WriteLine("Scores loaded.");
							}
							else
							{
								Trace.WriteLine("Score not loaded: category mismatch.");
							}
						}
					}
					else
					{
						Trace.WriteLine("Score not loaded: category length mismatch.");
					}
				}
				else
				{
					Trace.WriteLine("Incompatible score file (too old)");
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Failed to load scores: " + e.Message);
			}
			finally
			{
				// The stream is closed whether loading succeeded, was rejected or threw.
				stream.Close();
			}
		}

		private void HandleScoreFileNotFound(Exception exc)
		{
			// Only a missing file still raises ScoresLoaded, so listeners can go on with the empty
			// table; other errors are ignored here.
			if (exc is FileNotFoundException)
			{
				if (ScoresLoaded != null)
					ScoresLoaded();
				Trace.WriteLine("No score file found.");
			}
		}

		private void SaveScores(System.IO.FileStream stream)
		{
			try
			{
				lock (this.scoreTable)
				{
					// Every category list is trimmed to maxNumShowed before serializing, and the
					// stored version is raised to the current one.
					if (this.scoreTable.scoresVersion <= ScoreTable.version)
					{
						this.scoreTable.scoresVersion = ScoreTable.version;
						XmlSerializer serializer = new XmlSerializer(typeof(ScoreTable));
						this.scoreTable.scores = this.scoreTable.scores.Select(
							scores => scores.Count > maxNumShowed ? scores.Take(maxNumShowed).ToList() : scores
						).ToList();
						serializer.Serialize(stream, this.scoreTable);
						Trace.WriteLine("Scores saved.");
					}
					else
					{
						Trace.WriteLine("Scores not saved, version too high");
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Failed to save scores: " + e.Message);
			}
			finally
			{
				stream.Close();
			}
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			SpriteBatch batch = ScreenManager.SpriteBatch;
			SpriteFont font = ScreenManager.Font;

			// Figure out the size of the digits, so we can make the score to the right near-justified.
			// Plus, make sure they are all aligned.
			Vector2 digitSize = font.MeasureString("X");
			// Each digit gets an offset that centres it within the width of "X", so the digits
			// line up in fixed-width columns.
			float[] digitPositions = new float[10];
			for (int i = 0; i < 10; i++)
				digitPositions[i] = .5f * (digitSize.X - font.MeasureString(i.ToString()).X);
			batch.Begin();
			// Get the safe area
			Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
			Rectangle safeArea = viewport.TitleSafeArea;
			//draw the overview (with text icons)
			Color Normal = Color.White * (TransitionAlpha / 255f);
			if (categories != null)
			{
				var currentCategoryTitle = categories[category];
				var currentCategoryTitleSize = this.textRenderer.Measure(1f, currentCategoryTitle);
				
				var categoryPosition = new Vector2(
					safeArea.Left + 0.5f * (safeArea.Width - currentCategoryTitleSize.X),
					safeArea.Top + 0.1f * safeArea.Height);
				this.textRenderer.Render(batch, 1f, Normal, categoryPosition, categories[category]);
			}
			// Offsets for "Rank", "Player" and "Score".
			float RankOffsetX = safeArea.Left + 0.1f * safeArea.Width;
			float PlayerOffsetX = safeArea.Left + 0.175f * safeArea.Width;
			float ScoreOffsetX = safeArea.Left + 0.7f * safeArea.Width;
			// Figure out where vertically we start drawing the list
			float OffsetY = safeArea.Top + 0.2f * safeArea.Height;
			// and how much we offset it between the entries.
			float OffsetSpacingY = (0.75f * safeArea.Height) / 13;
			// Draw labels and get ready to draw the table
			batch.DrawString(font, "Player", new Vector2(PlayerOffsetX, OffsetY), Normal);
			batch.DrawString(font, "Score", new Vector2(ScoreOffsetX, OffsetY), Normal);
			OffsetY += 2 * OffsetSpacingY;
			// Ranks are shown 1-based, while activeRank is 0-based.
			int rank = 1;
			lock (this.scoreTable)
			{
				var scores = this.scoreTable.scores[category];
				foreach (var scoreData in scores)
				{
					// Write rank (the extra conditions are so that ranks taken earlier in the current game are drawn
					// in yellow; activeRank stores 0-based ranks, and thus the "+ 1").
					Color color = activeRankCategory.HasValue && activeRankCategory == category &&
											activeRank.HasValue && activeRank.Value + 1 == rank
											? Color.Yellow * (TransitionAlpha / 255f)
											: Color.White * (TransitionAlpha / 255f);
					batch.DrawString(font, rank.ToString(), new Vector2(RankOffsetX, OffsetY), color);
					// Write name
					batch.DrawString(font, scoreData.PlayerName, new Vector2(PlayerOffsetX, OffsetY), color);
					// Write score (pretty printed, too)
					int i = scoreData.Score;
					// Digits are drawn right to left from column 5, with leading zeros until
					// column 0 is reached, so 42 appears as 000042; larger numbers keep going into
					// negative columns.
					for (int j = 5; i > 0 || j >= 0; j--, i /= 10)
					{
						int digit = i % 10;
						batch.DrawString(font, digit.ToString(), new Vector2(ScoreOffsetX + j * digitSize.X + digitPositions[digit], OffsetY), color);
					}
					rank++;
					OffsetY += OffsetSpacingY;
				}
			}
			batch.End();
		}

		public override void HandleInput(InputState input)
		{
			base.HandleInput(input);

			if (categories != null && categories.Length >= 1)
			{
				PlayerIndex playerIndex;
				if (input.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out playerIndex))
				{
					// Adding Length minus one wraps backwards: with three categories, 0 becomes (0
					// + 3 - 1) % 3 = 2.
					category = (category + categories.Length - 1) % categories.Length;
				}
				else if (input.IsNewButtonPress(Buttons.RightShoulder, ControllingPlayer, out playerIndex))
				{
					category = (category + 1) % categories.Length;
				}
			}
		}
	}
}
