/*
 * Holds the selectable ships and renders their preview: a spinning 3D model of the current ship, a
 * fading attribute word that changes every two seconds, and the ship's name. The name, model path,
 * attribute, reticle, model and scale arrays are parallel and indexed by currentModel, which
 * NextShip and PreviousShip wrap around. The owning screen calls Update and Draw each frame and,
 * on confirmation, reads MakeShip, GetModel and CurrentReticle.
 */
using System;
using System.Linq;
using Asteroids;
using static Asteroids.ApiTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AsteroidHunter
{
    class ShipSelectionBase
    {
        private const float attributeTimeout = 2f;
        private string[] shipNames = new string[] {"Ramming Boar", "Finch"};
        private string[] modelNames = new string[] {"ShipModels\\ramming_boar",  "ShipModels\\finch"};
        private string[][] attributes = new string[][] {
            new string[] {"sturdy", "slow to react", "weak thrusters", "low fire power"},
            new string[] {"very reactive", "fast", "fragile", "high fire power"}
        };
        /// <summary>
        /// Order must match across every per-ship array and the cases in MakeShip, since one index
        /// selects all of them.
        /// </summary>
        private ReticleType[] reticleTypes = new ReticleType[] { ReticleType.ShapeRound, ReticleType.ShapeV };
        public Model[] shipModels;
        public float[] scales;
        private int currentAttribute;
        private int currentModel;
        private float attributeTimer = attributeTimeout;
        private float rotationVelocity = MathHelper.TwoPi / 10;
        private Matrix rotation;
        private SpriteBatch nameBatch;
        private SpriteFont font;
        private GraphicsDevice device;

        public ShipSelectionBase(ContentManager content, GraphicsDevice device, SpriteFont font) {
            rotation = Matrix.Identity;
            this.nameBatch = new SpriteBatch (device);
            currentModel = 0;
            this.font = font;
            this.device = device;
            shipModels = new Model[shipNames.Length];
            scales = new float[shipNames.Length];
            for (int i = 0; i < shipModels.Length; i++)
            {
                Model model = content.Load<Model>(modelNames[i]);
                model.SetProjection(
                    Matrix.CreatePerspective(device.Viewport.AspectRatio, 1, 1, 100));
                model.EnableDefaultLigthing();
                shipModels [i] = model;
                scales [i] = 5;
            }
        }

        public ShipProperties MakeShip() {
            ShipProperties result = new ShipProperties();
            // Each case fixes one ship's stats; the second fires every 0.17 s against 0.25 s
            // (about 5.9 against 4 shots per second) with two thirds of the first ship's mass. Any
            // other index returns the properties as freshly constructed.
            switch (currentModel) {
                case 0: 
                    result.JetForce = 1e4f;
                    result.SideJetForce = 1e4f;
                    result.AfterBurner = 15e3f;
                    result.DamageFactor = 0.038f;
                    result.ShootingCooldown = 0.25f;
                    result.Mass = 750;
                    result.Radius = 2;
                    result.PullRate = 1;
                    result.TurnRate = 1;
                    result.FireballRadius = 1.5f;
                    result.FireballSpeed = 750;
                    result.MaxSpeed = 200;
                    break;
                    
                case 1: 
                    result.JetForce = 1e4f;
                    result.SideJetForce = 1e4f;
                    result.AfterBurner = 20e3f;
                    result.DamageFactor = 0.05f;
                    result.ShootingCooldown = 0.17f;
                    result.Mass = 500;
                    result.Radius = 2;
                    result.PullRate = 2.5f;
                    result.TurnRate = 2.5f;
                    result.FireballRadius = 2;
                    result.FireballSpeed = 1000;
                    result.MaxSpeed = 300;
                    break;
            }
            return result;
        }

        public Model GetModel() {
            return shipModels [currentModel];
        }

        public ReticleType CurrentReticle {
            get {return reticleTypes[currentModel]; }
        }

        public void NextShip() {
            ++currentModel;
            // Wraps to 0 past the last ship; with two ships, 1 becomes 2 % 2 = 0. Both directions
            // reset the timer and attribute index so the new ship's list starts at its first
            // entry.
            currentModel = currentModel % shipModels.Length;
            attributeTimer = attributeTimeout;
            currentAttribute = 0;
        }

        public void PreviousShip() {
            --currentModel;
            if (currentModel == -1)
                currentModel = shipModels.Length - 1;
            attributeTimer = attributeTimeout;
            currentAttribute = 0;
        }

        public void Update(GameTime gameTime) {
            float seconds = (float) gameTime.ElapsedGameTime.TotalSeconds;
            // Rotation accumulates by elapsed seconds, so a full turn takes 10 seconds whatever
            // the frame rate.
            rotation = rotation * Matrix.CreateFromAxisAngle(
                Vector3.Up, rotationVelocity * seconds
            );
            attributeTimer -= seconds;
            if (attributeTimer <= 0) {
                attributeTimer = attributeTimeout;
                // With four attributes per ship the index cycles 0, 1, 2, 3, 0 every two seconds.
                currentAttribute = (currentAttribute + 1) % attributes[currentModel].Length;
            }
        }

        public void Draw(GameTime gameTime) {
            shipModels [currentModel].SetView(
                Matrix.CreateLookAt(
                    new Vector3(0, 10, 10),
                    Vector3.Zero,
                    Vector3.Up
                )
            );
            // Scale and spin apply about the model's origin before the translation, so the ship
            // turns in place and is shifted 5 units left of the camera's target.
            shipModels [currentModel].SetWorld(
                Matrix.CreateScale(scales[currentModel]) * rotation *
                Matrix.CreateTranslation(-5, 0, 0)
            );
            Asteroids.Graphics.drawModel(shipModels [currentModel]);

            nameBatch.Begin();
            const float blinkTime = .4f;
            // intensity1 fades the word out over the last 0.4 s before the timer expires,
            // intensity2 fades it in over the first 0.4 s after a reset, and the minimum gives
            // both. At timer 1.8, intensity2 = 1 - (1.8 - 2 + 0.4) / 0.4 = 0.5 while intensity1 is
            // 1.
            float intensity1 = MathHelper.Clamp(attributeTimer / blinkTime, 0, 1);
            float intensity2 = 1 - MathHelper.Clamp (
                (attributeTimer - attributeTimeout + blinkTime) / blinkTime, 0, 1
            );
            float intensity = Math.Min(intensity1, intensity2);
            Color attrColor = new Color (Color.White, intensity);
            Viewport viewport = device.Viewport;
            // The attribute's top-left corner sits at the screen centre; the name is centred
            // horizontally two line heights above the bottom edge.
            nameBatch.DrawString(font, attributes [currentModel][currentAttribute],
                new Vector2(viewport.Width / 2, viewport.Height / 2), attrColor);
            Vector2 size = font.MeasureString (shipNames [currentModel]); 
            float xPos = .5f * (viewport.Width - size.X);
            float yPos = viewport.Height - 2 * size.Y;
            nameBatch.DrawString(font, shipNames [currentModel],
                new Vector2(xPos, yPos), Color.White);
            nameBatch.End();
        }
    }
}
