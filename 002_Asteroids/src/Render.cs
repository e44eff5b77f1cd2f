/*
 * Draws one frame of the asteroid field for a single ship's camera, which sits at the origin: each
 * field object is placed by its offset from the ship, passed through WarpCoord.warp with the field
 * size, then culled and drawn. renderField is the main entry point. It builds the view from the
 * ship's direction, up vector and any camera shake, then draws asteroids as colour-grouped
 * instance batches per model and level of detail, then missiles, powerups and other ships as lit
 * models, and last fireballs and ship markers as textured quads that do not write depth. Effect
 * settings are built as chains of small BasicEffect-to-BasicEffect function objects and applied to
 * a model's effects through Graphics.setModelEffect. Separate entry points draw the scanning
 * gradient overlay, the missile HUD markers and the cockpit model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancedModelSample;
using static Talvafen.Profiling;

namespace Asteroids
{
    /// <summary>
    /// Static holder for the drawing entry points and the closure types they build. It keeps no
    /// static fields of its own; its properties read through to Rendering.Render each time they are
    /// used.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Render
    {
        /// <summary>
        /// Profiler shared with Rendering.Render. renderAsteroidsGroup starts and stops watches 0,
        /// 1 and 2 and then calls Update, so the profile data must hold at least three watches.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static ProfileData profiler
        {
            get
            {
                return Rendering.Render.renderProfile;
            }
        }

        /// <summary>
        /// Direction of light 0 for missiles, ships and powerups, and of the asteroid model's
        /// light. The cockpit computes its own light direction instead.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static Vector3 light_dir
        {
            get
            {
                return Rendering.Render.lightDirection;
            }
        }

        /// <summary>
        /// Ambient colour for asteroids when not scanning, and the ambient colour set directly on
        /// missile, ship and powerup effects. Inside renderAsteroidsGroup and renderAsteroids, a
        /// parameter of the same name hides this property.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static Vector3 ambient_light
        {
            get
            {
                return Rendering.Render.blueTint;
            }
        }

        /// <summary>
        /// Ambient tint for the moving `asteroids` set while scanning; renderField pairs it with a
        /// diffuse factor of 0.1.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static Vector3 scan_dynamic_ambient_light
        {
            get
            {
                return Rendering.Render.greenTint;
            }
        }

        /// <summary>
        /// Ambient tint for the `static_asts` set while scanning; renderField pairs it with a
        /// diffuse factor of 0.1.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static Vector3 scan_static_ambient_light
        {
            get
            {
                return Rendering.Render.dimAmbientLight;
            }
        }

        /// <summary>
        /// Appends the sphere and rotation, the colour, and the model index of asteroid `i` to
        /// three parallel lists, so that entry k of each list describes the same asteroid. `i`
        /// indexes the source arrays, so each of them must be longer than `i`.
        /// </summary>
        internal static void addVisible(Quaternion[] wpos, int[] model_idxs, Vector3[] colors, BoundingSphere[] bsph, List<Util.Pair<BoundingSphere, Quaternion>> sph_wpos, List<Vector3> colors_list, List<int> model_idxs_list, int i)
        {
            sph_wpos.Add(new Util.Pair<BoundingSphere, Quaternion>(bsph[i], wpos[i]));
            colors_list.Add(colors[i]);
            model_idxs_list.Add(model_idxs[i]);
        }

        /// <summary>
        /// Builds the world matrix for one instance. XNA matrices use row vectors, so the product
        /// rotates first, then scales, then translates; the scale therefore never moves the centre.
        /// The radius is divided by 200, so a sphere of radius 100 gets scale 0.5. The translation
        /// is the wrapped offset from center_pos, because the camera sits at the origin.
        /// </summary>
        internal static Matrix instanceMatrix(Vector3 center_pos, Vector3 field_vec, Util.Pair<BoundingSphere, Quaternion> sph_quat)
        {
            BoundingSphere sph = sph_quat.fst;
            Quaternion quat = sph_quat.snd;
            Vector3 posVec = WarpCoord.warp(field_vec, sph.Center - center_pos);
            Matrix qmat = Matrix.CreateFromQuaternion(quat);
            Matrix smat = Matrix.CreateScale(sph.Radius / 200f);
            Matrix tmat = Matrix.CreateTranslation(posVec);
            return qmat * smat * tmat;
        }

        /// <summary>
        /// Draws `len` consecutive entries of sph_wpos, starting at `first`, as one instanced call
        /// tinted by `color`. The tint passed on is diffuse_factor times color: a factor of 0.1
        /// turns a white batch into (0.1, 0.1, 0.1). A `len` of 0 produces an empty matrix array.
        /// </summary>
        internal static void drawInstanceBatch(Matrix view, Matrix projection, float diffuse_factor, Vector3 center_pos, Vector3 field_vec, Util.Pair<BoundingSphere, Quaternion>[] sph_wpos, int first, int len, Vector3 color, InstancedModel model, Texture2D texture)
        {
            // GetSubArray copies the range into a new array and throws if first plus len runs past
            // the end of sph_wpos.
            Util.Pair<BoundingSphere, Quaternion>[] batch = ArrayModule.GetSubArray<Util.Pair<BoundingSphere, Quaternion>>(sph_wpos, first, len);
            Matrix[] matricies = new Matrix[batch.Length];
            for (int n = 0; n < batch.Length; n++)
            {
                matricies[n] = Render.instanceMatrix(center_pos, field_vec, batch[n]);
            }
            model.DrawInstances(matricies, view, projection, diffuse_factor * color, texture);
        }

        /// <summary>
        /// Draws, with one level of detail, every asteroid whose model index equals model_idx. It
        /// sets fog and lighting on the instanced model, culls the asteroids, packs the survivors
        /// into compact arrays, and draws runs of equal colour as instanced batches. bsph, wpos,
        /// colors, rank and model_idxs are parallel arrays indexed by asteroid.
        /// </summary>
        public static void renderAsteroidsGroup(int model_idx, ApiTypes.ModelLod model, Texture2D texture, Matrix view, Matrix projection, float field_size, Vector3 center_pos, float diffuse_factor, Vector3 ambient_light, BoundingSphere[] bsph, Quaternion[] wpos, Vector3[] colors, int[] rank, int[] model_idxs)
        {
            Vector3 field_vec = new Vector3(field_size, field_size, field_size);
            // Fog starts at 90% of the field size and is complete at the full field size. For a
            // field of 1000, fog begins at 900 and reaches the zero fog colour at 1000.
            float dfield_Size = field_size * 0.9f;
            Vector4 fog_color = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
            // The diffuse and ambient shares add up to 1. A diffuse factor of 0.1 leaves 0.9 of
            // the ambient tint; a factor of 1.0 leaves no ambient light at all.
            float ambient_factor = 1.0f - diffuse_factor;
            model.model.FogEnabled = true;
            model.model.FogNear = dfield_Size;
            model.model.FogFar = field_size;
            model.model.FogColor = fog_color;
            // `ambient_light` here is the method parameter, not the static property of the same
            // name.
            model.model.AmbientLight = ambient_factor * ambient_light;
            model.model.LightDirection = light_dir;
            // Watch 0 times the cull pass.
            Render.profiler.watches[0].Start();
            // The frustum is built from this frame's view and projection. Because the camera is at
            // the origin, the spheres tested against it must be camera-relative, which
            // VisibleAsteroidIterator ensures.
            BoundingFrustum frustum = new BoundingFrustum(view * projection);
            // The capacity of 1000 only presizes the list; more visible asteroids simply make it
            // grow.
            List<int> filtered = new List<int>(1000);
            // Walks rank and bsph in step by index and appends each passing index to `filtered`,
            // so the indices come out in ascending order. The two arrays must have equal lengths,
            // or the iteration throws.
            ArrayModule.IterateIndexed2<int, BoundingSphere>(new VisibleAsteroidIterator(model_idx, model, center_pos, model_idxs, field_vec, frustum, filtered), rank, bsph);
            int[] visible = filtered.ToArray();
            Render.profiler.watches[0].Stop();
            // Watch 1 times copying the visible asteroids' data into compact arrays.
            Render.profiler.watches[1].Start();
            List<Util.Pair<BoundingSphere, Quaternion>> sph_wpos = new List<Util.Pair<BoundingSphere, Quaternion>>(visible.Length);
            List<Vector3> colors_list = new List<Vector3>(visible.Length);
            List<int> model_idxs_list = new List<int>(visible.Length);
            for (int n = 0; n < visible.Length; n++)
            {
                Render.addVisible(wpos, model_idxs, colors, bsph, sph_wpos, colors_list, model_idxs_list, visible[n]);
            }
            Util.Pair<BoundingSphere, Quaternion>[] sph_wposs = sph_wpos.ToArray();
            Vector3[] colors_array = colors_list.ToArray();
            int[] model_idxs_array = model_idxs_list.ToArray();
            Render.profiler.watches[1].Stop();
            // Watch 2 times the batched draws.
            Render.profiler.watches[2].Start();
            // Runs of equal colour are merged into one draw. The current run starts as white with
            // length 0, so when the first visible asteroid is not white, the first draw receives a
            // length of 0. Only neighbouring entries merge: colours W, W, R, R, W give draws (0,
            // 2, W) and (2, 2, R) inside the loop and (4, 1, W) after it.
            Vector3 last_color = Microsoft.Xna.Framework.Color.White.ToVector3();
            int last_first = 0;
            int last_len = 0;
            for (int val = 0; val < colors_array.Length; ++val)
            {
                if (colors_array[val] == last_color)
                {
                    last_len++;
                }
                else
                {
                    Render.drawInstanceBatch(view, projection, diffuse_factor, center_pos, field_vec, sph_wposs, last_first, last_len, last_color, model.model, texture);
                    last_color = colors_array[val];
                    last_first = val;
                    last_len = 1;
                }
            }
            // Flushes the last run. With no visible asteroids, this is the only draw: white, with
            // a length of 0.
            Render.drawInstanceBatch(view, projection, diffuse_factor, center_pos, field_vec, sph_wposs, last_first, last_len, last_color, model.model, texture);
            Render.profiler.watches[2].Stop();
            // Update runs once per group, after all three watches have stopped.
            Render.profiler.Update();
        }

        /// <summary>
        /// Draws one asteroid set for every model. models[k] holds the levels of detail of model k
        /// and textures[k] its texture; model k draws only asteroids whose model_idxs entry is k.
        /// models and textures must have equal lengths, or the iteration throws. Each level of
        /// detail runs its own cull with its own distance_squared limit.
        /// </summary>
        public static void renderAsteroids(ApiTypes.ModelLod[][] models, Texture2D[] textures, Matrix view, Matrix projection, float field_size, Vector3 center_pos, float factor, Vector3 ambient_light, BoundingSphere[] bsph, Quaternion[] wpos, Vector3[] colors, int[] rank, int[] model_idxs)
        {
            ArrayModule.IterateIndexed2<ApiTypes.ModelLod[], Texture2D>(new AsteroidGroupIterator(view, projection, field_size, center_pos, factor, ambient_light, bsph, wpos, colors, rank, model_idxs), models, textures);
        }

        /// <summary>
        /// Returns a function that sets World on the shared quad effect for one fireball. The quad
        /// is scaled by the fireball's radius and placed at its wrapped offset, with forward
        /// pointing from the fireball back to the origin so the quad faces the camera. A zero
        /// offset would leave forward undefined; renderFireballs passes only fireballs whose
        /// WarpCoord.distSq is above 50.
        /// </summary>
        internal static FSharpFunc<BasicEffect, BasicEffect> fireballWorldSetter(Vector3 center_pos, Vector3 field_vec, Fireball.State fb)
        {
            Vector3 val = fb.pos - center_pos;
            Vector3 posVec = WarpCoord.warp(field_vec, val);
            Matrix smat = Matrix.CreateScale(fb.radius);
            Matrix maty = Matrix.CreateWorld(posVec, posVec / -posVec.Length(), Vector3.UnitY);
            Matrix world = smat * maty;
            return new Render.FireballWorldSetter(world);
        }

        /// <summary>
        /// Draws fireballs as camera-facing textured quads through one shared BasicEffect.
        /// Projection, view and texture are set once; each fireball adds only a World setter.
        /// Blending is on and depth is tested but not written, so solid objects hide fireballs but
        /// fireballs do not hide each other. Blend and depth states go back to Opaque and Default
        /// afterwards.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 4, 1, 1, 1, 1, 1, 1 })]
        public static void renderFireballs(GraphicsDevice dev, VertexPositionNormalTexture[] quad_0, int[] quad_1, VertexDeclaration quad_2, BasicEffect quad_3, Texture2D texture, Matrix view, Matrix projection, float field_size, Fireball.State[] fbs, Vector3 center_pos)
        {
            Vector3 field_vec = new Vector3(field_size, field_size, field_size);
            quad_3.Projection = projection;
            quad_3.View = view;
            quad_3.Texture = texture;
            quad_3.TextureEnabled = true;
            Graphics.enableTransparency(dev);
            dev.DepthStencilState = DepthStencilState.DepthRead;
            FSharpFunc<BasicEffect, BasicEffect>[] effects;
            // Drops fireballs whose squared wrapped distance from the camera is 50 or less.
            Fireball.State[] far_fbs = ArrayModule.Filter<Fireball.State>(new Render.FireballDistanceFilter(center_pos, field_vec), fbs);
            effects = new FSharpFunc<BasicEffect, BasicEffect>[far_fbs.Length];
            for (int n = 0; n < far_fbs.Length; n++)
            {
                effects[n] = Render.fireballWorldSetter(center_pos, field_vec, far_fbs[n]);
            }
            // Draws the quad once for each entry of `effects`, so an empty filter result draws
            // nothing.
            Quad.drawQuads<BasicEffect>(dev, quad_0, quad_1, quad_2, quad_3, effects);
            dev.DepthStencilState = DepthStencilState.Default;
            dev.BlendState = BlendState.Opaque;
        }

        /// <summary>
        /// Sets one missile's view and world matrices on the model and draws it. Position and
        /// orientation come from the ship record inside the missile state. Lighting, projection and
        /// colour must already be on the model's effects from renderMissiles.
        /// </summary>
        internal static void renderMissile(Model model, Matrix view, Vector3 center_pos, Vector3 field_vec, Missile.State m)
        {
            Vector3 val = m.ship.physx.pos - center_pos;
            Vector3 posVec = WarpCoord.warp(field_vec, val);
            // The missile model is drawn at a quarter of the value in `radius`. For example, a value
            // of 8 draws at scale 2.
            float missileScale = m.ship.props.radius / 4f;
            Matrix smat = Matrix.CreateScale(missileScale);
            Vector3 forward = m.ship.direction;
            Vector3 up = m.ship.up;
            Matrix maty = Matrix.CreateWorld(posVec, forward, up);
            // Only view and world are replaced here; the shared settings applied in renderMissiles
            // stay in place.
            Graphics.setModelEffect<BasicEffect>(Graphics.setMatrices(view, smat * maty), model);
            Graphics.drawModel(model);
        }

        /// <summary>
        /// Applies the shared missile effect to the model once, then draws each missile. Unwrapped,
        /// the chain runs on every effect in this order: projection, khaki diffuse colour, light 0
        /// along light_dir in white, the ambient property, then lighting enabled.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
        public static void renderMissiles(Model model, Matrix view, Matrix projection, float field_size, Missile.State[] missiles, Vector3 center_pos)
        {
            Vector3 field_vec = new Vector3(field_size, field_size, field_size);
            // `f` first holds the khaki setter. It is reused below for the light setter, after
            // MissileProjectionSetter has already captured this first value.
            FSharpFunc<BasicEffect, BasicEffect> f = Graphics.setDiffuseColor(Microsoft.Xna.Framework.Color.Khaki);
            FSharpFunc<BasicEffect, BasicEffect> setColor;
            FSharpFunc<BasicEffect, BasicEffect> setColorInner;
            FSharpFunc<BasicEffect, BasicEffect> setAmbient;
            setColor = new Render.MissileProjectionSetter(projection, f);
            Vector3 colorFPP = Vector3.One;
            f = new Render.MissileLightSetter(colorFPP);
            setColorInner = new Render.MissileEffectComposer(setColor, f);
            setAmbient = new Render.MissileAmbientSetter(setColorInner);
            Graphics.setModelEffect<BasicEffect>(new Render.MissileLightingEnabler(setAmbient), model);
            // The null check comes after the shared effect has been applied, so a null array still
            // changes the model's effects before the exception is thrown.
            if (missiles == null)
            {
                throw new ArgumentNullException("array");
            }
            for (int n = 0; n < missiles.Length; n++)
            {
                Render.renderMissile(model, view, center_pos, field_vec, missiles[n]);
            }
        }

        /// <summary>
        /// Draws every ship except index `skip`, pairing models[k] with ships[k]; Zip throws if the
        /// two arrays differ in length. ShipIterator applies each drawn ship's full effect chain
        /// and matrices.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1 })]
        public static void renderShips(Model[] models, Matrix view, Matrix projection, float field_size, int skip, Ship.State[] ships, Vector3 center_pos)
        {
            Vector3 field_vec = new Vector3(field_size, field_size, field_size);
            ArrayModule.IterateIndexed<Tuple<Model, Ship.State>>(new Render.ShipIterator(view, projection, skip, center_pos, field_vec), ArrayModule.Zip<Model, Ship.State>(models, ships));
        }

        /// <summary>
        /// While scan_mode is Scanning, stretches a 128 by 16 slice of the gradient texture over
        /// the whole viewport with additive blending. The slice's left edge moves left as the scan
        /// value rises: 0 gives x 256, 0.5 gives 128, and 1 gives 0. In any other mode, nothing is
        /// drawn and the batch is not touched.
        /// </summary>
        public static void renderScanGradient(Viewport rect, SpriteBatch batch, Texture2D texture, ApiTypes.ScanMode scan_mode)
        {
            if (scan_mode is ApiTypes.ScanMode.Scanning)
            {
                ApiTypes.ScanMode.Scanning scanning = (ApiTypes.ScanMode.Scanning)scan_mode;
                float scanning_value = scanning.item;
                // End sits in finally, so the batch is closed even if Draw throws.
                try
                {
                    batch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                    // The cast truncates toward zero: a scan value of 0.3 gives -76.8, which
                    // becomes -76, so x is 180.
                    Rectangle slice = new Rectangle((int)(-scanning_value * 256f) + 256, 0, 128, 16);
                    batch.Draw(texture, new Rectangle(0, 0, rect.Width, rect.Height), new Rectangle?(slice), Microsoft.Xna.Framework.Color.White);
                }
                finally
                {
                    batch.End();
                }
            }
        }

        /// <summary>
        /// Draws one ship's marker quad if a sphere of radius 10 around the ship's wrapped position
        /// touches the frustum. The quad is scaled by 10 and turned to face the origin. Its effect
        /// chain sets white diffuse, the marker texture, view and world, and projection last,
        /// because MarkerProjectionSetter runs its inner function before setting its own value.
        /// </summary>
        internal static void renderShipMarker(GraphicsDevice dev, Tuple<VertexPositionNormalTexture[], int[], VertexDeclaration, BasicEffect> quad, Texture2D texture, Matrix view, Matrix projection, Vector3 pos, Vector3 V, BoundingFrustum frustum, Ship.State ship)
        {
            Vector3 world_pos;
            Vector3 wpos = ship.physx.pos;
            // V is the field vector, so this is the same wrapped, camera-relative offset that
            // renderShips uses for the ship model.
            world_pos = WarpCoord.warp(V, wpos - pos);
            BoundingSphere sphere = new BoundingSphere(world_pos, 10f);
            if (frustum.Intersects(sphere))
            {
                Matrix smat = Matrix.CreateScale(10f);
                // Forward points from the marker back to the origin, so the quad faces the camera;
                // a ship at the camera position would give a zero length here.
                Vector3 forward = world_pos / -world_pos.Length();
                Vector3 up = Vector3.UnitY;
                Matrix maty = Matrix.CreateWorld(world_pos, forward, up);
                Matrix world = smat * maty;
                FSharpFunc<BasicEffect, BasicEffect> setDiffColor = new Render.MarkerDiffuseSetter(Vector3.One);
                FSharpFunc<BasicEffect, BasicEffect> setSpriteTexture = new Render.MarkerTextureSetter(texture);
                FSharpFunc<BasicEffect, BasicEffect> setColor = new Render.MarkerColorComposer(setDiffColor, setSpriteTexture);
                FSharpFunc<BasicEffect, BasicEffect> setMatrices = Graphics.setMatrices(view, world);
                FSharpFunc<BasicEffect, BasicEffect> setSpriteEffect = new Render.MarkerMatricesComposer(setColor, setMatrices);
                FSharpFunc<BasicEffect, BasicEffect> setProj = new Render.MarkerProjectionSetter(projection, setSpriteEffect);
                Quad.drawQuad<BasicEffect>(dev, setProj, quad.Item1, quad.Item2, quad.Item3, quad.Item4);
            }
        }

        /// <summary>
        /// Draws a marker for every ship except `skip`, with additive blending and depth tested but
        /// not written, then restores Opaque blending and Default depth. One frustum is built for
        /// the pass and shared by all marker tests. The quad and its BasicEffect are the same ones
        /// renderFireballs uses; each marker sets the texture, matrices, projection and diffuse
        /// colour again.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 4, 1, 1, 1, 1, 1, 1, 1 })]
        public static void renderShipMarkers(GraphicsDevice dev, VertexPositionNormalTexture[] quad_0, int[] quad_1, VertexDeclaration quad_2, BasicEffect quad_3, Texture2D texture, Matrix view, Matrix projection, float field_size, int skip, Ship.State[] ships, Vector3 pos)
        {
            Tuple<VertexPositionNormalTexture[], int[], VertexDeclaration, BasicEffect> quad = new Tuple<VertexPositionNormalTexture[], int[], VertexDeclaration, BasicEffect>(quad_0, quad_1, quad_2, quad_3);
            Vector3 field_vec = new Vector3(field_size, field_size, field_size);
            Matrix viewproj = view * projection;
            BoundingFrustum frustum = new BoundingFrustum(viewproj);
            Graphics.enableAdditiveTransparency(dev);
            dev.DepthStencilState = DepthStencilState.DepthRead;
            ArrayModule.IterateIndexed<Ship.State>(new Render.ShipMarkerIterator(dev, texture, view, projection, skip, pos, quad, field_vec, frustum), ships);
            dev.DepthStencilState = DepthStencilState.Default;
            dev.BlendState = BlendState.Opaque;
        }

        /// <summary>
        /// Projects a camera-relative point to pixel coordinates measured from the viewport's own
        /// top-left corner. Viewport.Project includes the viewport's X and Y offset, so those are
        /// subtracted: with a viewport at X = 640, a point landing at screen x 700 gives 60. Z
        /// keeps the projected depth. The world matrix is the identity because x is already in the
        /// space that `view` expects.
        /// </summary>
        internal static Vector3 projectToViewport(Viewport viewport, Matrix view, Matrix projection, Vector3 x)
        {
            return viewport.Project(x, projection, view, Matrix.Identity) - new Vector3((float)viewport.X, (float)viewport.Y, 0f);
        }

        /// <summary>
        /// Gives the missile's wrapped offset from center_pos, the same camera-relative position
        /// used when the missile model is drawn.
        /// </summary>
        internal static Vector3 missileHudPosition(Vector3 V, Vector3 center_pos, Missile.State m)
        {
            Vector3 pos = m.ship.physx.pos;
            return WarpCoord.warp(V, pos - center_pos);
        }

        /// <summary>
        /// Draws the HUD texture as a 64 by 64 square centred on the screen point; z is ignored. A
        /// point at (100, 50) gives the rectangle (68, 18, 64, 64), and the casts truncate toward
        /// zero.
        /// </summary>
        internal static void drawMissileMarker(SpriteBatch batch, Texture2D hud_texture, Vector3 pos)
        {
            float rectbound = 64f;
            batch.Draw(hud_texture, new Rectangle((int)(pos.X - rectbound / 2f), (int)(pos.Y - rectbound / 2f), (int)rectbound, (int)rectbound), Microsoft.Xna.Framework.Color.White);
        }

        /// <summary>
        /// Puts a HUD square on every missile whose wrapped position lies inside or on the frustum.
        /// Positions pass through three stages: wrapped offsets, those kept by
        /// FrustumContainsFilter, then viewport pixels. Nothing here calls Begin or End, so the
        /// caller must have already begun the sprite batch before SpriteBatch.Draw is reached.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1, 1 })]
        public static void renderMissileHUD(SpriteBatch batch, Texture2D hud_texture, Vector3 V, Viewport viewport, Matrix view, Matrix projection, Missile.State[] missiles, Vector3 center_pos)
        {
            Matrix viewproj = view * projection;
            BoundingFrustum frustum = new BoundingFrustum(viewproj);
            FSharpFunc<Vector3, bool> inFrustum = new Render.FrustumContainsFilter(frustum);
            if (missiles == null)
            {
                throw new ArgumentNullException("array");
            }
            Vector3[] positions = new Vector3[missiles.Length];
            for (int n = 0; n < missiles.Length; n++)
            {
                positions[n] = Render.missileHudPosition(V, center_pos, missiles[n]);
            }
            // The frustum test keeps points behind the camera off the HUD, since their projected
            // coordinates would otherwise still land somewhere on screen.
            Vector3[] worldspace = ArrayModule.Filter<Vector3>(inFrustum, positions);
            Vector3[] screenspace = new Vector3[worldspace.Length];
            for (int n = 0; n < worldspace.Length; n++)
            {
                screenspace[n] = Render.projectToViewport(viewport, view, projection, worldspace[n]);
            }
            for (int n = 0; n < screenspace.Length; n++)
            {
                Render.drawMissileMarker(batch, hud_texture, screenspace[n]);
            }
        }

        /// <summary>
        /// Combines the hashes of the seven colours, computed under `comp`, in this order:
        /// missiles, laser, large fireball, multiple fire, fast fireball, fast cooldown, full
        /// shield. Each step adds the colour's hash to the running value shifted left by 6 and the
        /// running value shifted right by 2, then adds a fixed constant. In the default unchecked
        /// context the int arithmetic wraps on overflow, and &gt;&gt; keeps the sign. Records with
        /// equal colours under the same comparer get equal hashes.
        /// </summary>
        internal static int hashPowerupColors(IEqualityComparer comp, PowerupColors powerupColors, Unit unitVar)
        {
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, powerupColors.missilesColor) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, powerupColors.laserColor) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, powerupColors.largeFireballColor) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, powerupColors.multipleFireColor) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, powerupColors.fastFireballColor) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, powerupColors.fastCoolDownColor) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, powerupColors.fullShieldColor) + ((num << 6) + (num >> 2)));
            return num;
        }

        /// <summary>
        /// Draws one powerup unless its `hidden` flag is set. Shared lighting and projection must
        /// already be on the model; each powerup sets only its diffuse colour and matrices.
        /// </summary>
        internal static void renderPowerup(Model model, Matrix view, Vector3 center_pos, Vector3 field_vec, FSharpFunc<BasicEffect, BasicEffect> setColorFullShield, FSharpFunc<BasicEffect, BasicEffect> setColorFastCoolDown, FSharpFunc<BasicEffect, BasicEffect> setColorFastFireball, FSharpFunc<BasicEffect, BasicEffect> setColorMultipleFire, FSharpFunc<BasicEffect, BasicEffect> setColorLargeFire, FSharpFunc<BasicEffect, BasicEffect> setColorLaser, FSharpFunc<BasicEffect, BasicEffect> setColorMissiles, Powerup.State pwr)
        {
            // A hidden powerup makes no effect changes, so the model keeps whatever settings the
            // previous drawn powerup left on it.
            if (!pwr.hidden)
            {
                Vector3 val = pwr.physx.pos - center_pos;
                Vector3 posVec = WarpCoord.warp(field_vec, val);
                // Every powerup draws at scale 2, which is 8 divided by 4, whatever size the
                // powerup itself has.
                float check = 8f;
                float s = check / 4f;
                Matrix smat = Matrix.CreateScale(s);
                // Powerups keep one fixed orientation, facing +X with +Y up.
                Vector3 forward = Vector3.UnitX;
                Vector3 up = Vector3.UnitY;
                Matrix maty = Matrix.CreateWorld(posVec, forward, up);
                FSharpFunc<BasicEffect, BasicEffect> setColor;
                // Tags 1 to 6 select their own colour setters; tag 0 and any other value use the
                // full-shield setter.
                int tag = pwr.kind.Tag;
                switch (tag)
                {
                    case 1:
                        setColor = setColorFastCoolDown;
                        break;
                    case 2:
                        setColor = setColorFastFireball;
                        break;
                    case 3:
                        setColor = setColorMultipleFire;
                        break;
                    case 4:
                        setColor = setColorLargeFire;
                        break;
                    case 5:
                        setColor = setColorLaser;
                        break;
                    case 6:
                        setColor = setColorMissiles;
                        break;
                    default:
                        setColor = setColorFullShield;
                        break;
                }
                FSharpFunc<BasicEffect, BasicEffect> setMatrices = Graphics.setMatrices(view, smat * maty);
                // PowerupEffectComposer runs the matrix setter first and the colour setter second,
                // on top of the shared settings from renderPowerups.
                Graphics.setModelEffect<BasicEffect>(new Render.PowerupEffectComposer(setColor, setMatrices), model);
                Graphics.drawModel(model);
            }
        }

        /// <summary>
        /// Builds seven diffuse-colour setters once per call, applies the shared lighting to the
        /// model, then draws each powerup with the setter its kind selects. The shared chain sets
        /// projection, light 0 along light_dir in white, the ambient property, and then lighting
        /// enabled. It sets no diffuse colour, so that colour comes from the setter chosen for each
        /// powerup.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1 })]
        public static void renderPowerups(Model model, PowerupColors powerup_colors, Matrix view, Matrix projection, float field_size, Powerup.State[] pwrs, Vector3 center_pos)
        {
            Vector3 field_vec = new Vector3(field_size, field_size, field_size);
            FSharpFunc<BasicEffect, BasicEffect> colFullShield = Graphics.setDiffuseColor(powerup_colors.fullShieldColor);
            FSharpFunc<BasicEffect, BasicEffect> colFastCD = Graphics.setDiffuseColor(powerup_colors.fastCoolDownColor);
            FSharpFunc<BasicEffect, BasicEffect> colFastFB = Graphics.setDiffuseColor(powerup_colors.fastFireballColor);
            FSharpFunc<BasicEffect, BasicEffect> colFB = Graphics.setDiffuseColor(powerup_colors.multipleFireColor);
            FSharpFunc<BasicEffect, BasicEffect> colFBHeavy = Graphics.setDiffuseColor(powerup_colors.largeFireballColor);
            FSharpFunc<BasicEffect, BasicEffect> colLaser = Graphics.setDiffuseColor(powerup_colors.laserColor);
            FSharpFunc<BasicEffect, BasicEffect> colMissiles = Graphics.setDiffuseColor(powerup_colors.missilesColor);
            FSharpFunc<BasicEffect, BasicEffect> setColor;
            FSharpFunc<BasicEffect, BasicEffect> setProj;
            Vector3 colorFPP = Vector3.One;
            FSharpFunc<BasicEffect, BasicEffect> setLight = new Render.PowerupLightSetter(colorFPP);
            setProj = new Render.PowerupProjectionSetter(projection, setLight);
            setColor = new Render.PowerupAmbientSetter(setProj);
            Graphics.setModelEffect<BasicEffect>(new Render.PowerupLightingEnabler(setColor), model);
            // As in renderMissiles, the shared effect is already applied when a null array is
            // rejected.
            if (pwrs == null)
            {
                throw new ArgumentNullException("array");
            }
            for (int n = 0; n < pwrs.Length; n++)
            {
                Render.renderPowerup(model, view, center_pos, field_vec, colFullShield, colFastCD, colFastFB, colFB, colFBHeavy, colLaser, colMissiles, pwrs[n]);
            }
        }

        /// <summary>
        /// Draws the whole field as seen from ship `ship_idx`. Each object's position is taken
        /// relative to ship.physx.pos, and the camera sits at the origin. Asteroids come first with
        /// transparency on; missiles, powerups and other ships follow with opaque blending;
        /// fireballs and markers come last with depth tested but not written.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 4, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 })]
        public static void renderField(GraphicsDevice dev, VertexPositionNormalTexture[] quad_0, int[] quad_1, VertexDeclaration quad_2, BasicEffect quad_3, Texture2D fireball_texture, Texture2D marker_texture, ApiTypes.ModelLod[][] asteroid_model_lods, Texture2D[] asteroid_textures, Model missile_model, Model powerup_model, Model[] ship_models, PowerupColors powerup_colors, Matrix projection, Field.State field, int ship_idx, ApiTypes.ScanMode scan_mode)
        {
            // field.ships and field.cameras are indexed by the same ship_idx; an index outside
            // either array throws.
            Ship.State ship = field.ships[ship_idx];
            Matrix shaking;
            Camera.CameraState cameraState = field.cameras[ship_idx];
            // A shaking camera puts its shake matrix in front of the look-at view. Any other
            // camera state uses the identity, which leaves the plain look-at view.
            if (cameraState is Camera.CameraState.Shaking)
            {
                shaking = ((Camera.CameraState.Shaking)cameraState).item1;
            }
            else
            {
                shaking = Matrix.Identity;
            }
            // The eye is at the origin because every object is positioned by its offset from the
            // ship, not by its absolute position.
            Matrix view = shaking * Matrix.CreateLookAt(Vector3.Zero, ship.direction, ship.up);

            Tuple<float, Vector3> asset_ambient_info;
            // While scanning, the asteroids get a diffuse factor of 0.1, so the ambient tint
            // supplies 90% of their colour. The `static_asts` set uses the static scan colour, and the `asteroids`
            // set uses the dynamic one.
            if (scan_mode is ApiTypes.ScanMode.Scanning)
            {
                asset_ambient_info = new Tuple<float, Vector3>(0.1f, scan_static_ambient_light);
            }
            else
            {
                asset_ambient_info = new Tuple<float, Vector3>(1.0f, ambient_light);
            }
            float asteroid_factor_skybox = asset_ambient_info.Item1;
            Vector3 asteroid_ambient_light = asset_ambient_info.Item2;

            // Same choice as above, but for the moving `asteroids` set, which takes the dynamic
            // scan tint.
            Tuple<float, Vector3> asset_ambient_info2;
            if (scan_mode is ApiTypes.ScanMode.Scanning)
            {
                asset_ambient_info2 = new Tuple<float, Vector3>(0.1f, scan_dynamic_ambient_light);
            }
            else
            {
                asset_ambient_info2 = new Tuple<float, Vector3>(1.0f, ambient_light);
            }
            float asteroid_factor_skybox2 = asset_ambient_info2.Item1;
            Vector3 asteroid_ambient_light2 = asset_ambient_info2.Item2;
            // Asteroids draw with transparency on. Blend and depth states are reset right after
            // both sets so that the models that follow draw opaque with depth writes.
            Graphics.enableTransparency(dev);
            // Moving asteroids are drawn first with the second pair of values, then static
            // asteroids with the first pair; both use the same models and textures.
            Render.renderAsteroids(asteroid_model_lods, asteroid_textures, view, projection, field.field_size, ship.physx.pos, asteroid_factor_skybox2, asteroid_ambient_light2, field.asteroids.bsph, field.asteroids.wpos, field.asteroids.color, field.asteroids.rank, field.asteroids.model_type);
            Render.renderAsteroids(asteroid_model_lods, asteroid_textures, view, projection, field.field_size, ship.physx.pos, asteroid_factor_skybox, asteroid_ambient_light, field.static_asts.bsph, field.static_asts.wpos, field.static_asts.color, field.static_asts.rank, field.static_asts.model_type);
            dev.BlendState = BlendState.Opaque;
            dev.DepthStencilState = DepthStencilState.Default;
            // Missiles are drawn twice: the `missiles` array directly, and the present entries of the
            // optional `ship_missiles` array.
            Render.renderMissiles(missile_model, view, projection, field.field_size, field.missiles, ship.physx.pos);
            // An F# None is represented as null, so a non-null option is a missile that is
            // present.
            FSharpOption<Missile.State>[] missileOptions = ArrayModule.Filter<FSharpOption<Missile.State>>(new Render.MissileOptionFilter(), field.ship_missiles);
            Missile.State[] renderMissiles = new Missile.State[missileOptions.Length];
            for (int n = 0; n < missileOptions.Length; n++)
            {
                renderMissiles[n] = OptionModule.GetValue<Missile.State>(missileOptions[n]);
            }
            Render.renderMissiles(missile_model, view, projection, field.field_size, renderMissiles, ship.physx.pos);
            Render.renderPowerups(powerup_model, powerup_colors, view, projection, field.field_size, field.powerups, ship.physx.pos);
            // Passing ship_idx as `skip` keeps the viewer's own ship from being drawn around the
            // camera.
            Render.renderShips(ship_models, view, projection, field.field_size, ship_idx, field.ships, ship.physx.pos);
            // Fireballs and markers share the quad buffers and its BasicEffect; each pass sets the
            // effect values it needs before drawing.
            Render.renderFireballs(dev, quad_0, quad_1, quad_2, quad_3, fireball_texture, view, projection, field.field_size, field.fireballs, ship.physx.pos);
            Render.renderShipMarkers(dev, quad_0, quad_1, quad_2, quad_3, marker_texture, view, projection, field.field_size, ship_idx, field.ships, ship.physx.pos);
        }

        /// <summary>
        /// Draws the cockpit model fixed in front of the camera. Its view is only the shake matrix,
        /// not the look-at view, so it moves with camera shake but not with ship rotation. The
        /// model sits at (0, -0.225, -0.5), facing -Z with +Y up.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        public static void renderCockpit(Matrix view, Matrix projection, Matrix shaking, Model cockpit_model)
        {
            FSharpFunc<BasicEffect, BasicEffect> setWorldAndView = new Render.CockpitProjectionViewSetter(projection, shaking);
            Matrix world = Matrix.CreateWorld(new Vector3(0.0f, -0.225f, -0.5f), -Vector3.UnitZ, Vector3.UnitY);
            FSharpFunc<BasicEffect, BasicEffect> setWorld = new Render.CockpitWorldSetter(world);
            FSharpFunc<BasicEffect, BasicEffect> setWorldComposed = new Render.CockpitWorldComposer(setWorldAndView, setWorld);
            // Light 0 points along (-1, -1, -1) transformed by `view`, so the cockpit lighting
            // changes as the ship turns even though the cockpit itself stays fixed.
            Vector3 light = Vector3.Transform(-Vector3.One, view);
            // This grey of 0.6 is passed to CockpitLightSetter as the colour of light 0, not as
            // the ambient colour.
            Vector3 ambient = 0.6f * Vector3.One;
            FSharpFunc<BasicEffect, BasicEffect> setLight = new Render.CockpitLightSetter(light, ambient);
            FSharpFunc<BasicEffect, BasicEffect> setLightComposed = new Render.CockpitLightComposer(setWorldComposed, setLight);
            FSharpFunc<BasicEffect, BasicEffect> enableLighting = new Render.CockpitLightingEnabler(setLightComposed);
            // Unwrapped, the chain sets projection and the shake view, then world, then light 0,
            // then enables lighting, and finally per-pixel lighting.
            Graphics.setModelEffect<BasicEffect>(new Render.CockpitPerPixelLightingEnabler(enableLighting), cockpit_model);
            Graphics.drawModel(cockpit_model);
        }

        /// <summary>
        /// Per-asteroid cull test. It appends the index `i` to `filtered` when the asteroid has a
        /// non-negative rank, uses this model, its wrapped sphere touches the frustum, and its
        /// squared wrapped distance is below `distance_squared`.
        /// </summary>
        internal class VisibleAsteroidIterator : OptimizedClosures.FSharpFunc<int, int, BoundingSphere, Unit>
        {
            /// <summary>
            /// Only asteroids whose model_idxs entry equals this index can pass.
            /// </summary>
            public int model_idx;
            /// <summary>
            /// The level of detail whose distance_squared limits how far away a passing asteroid
            /// may be.
            /// </summary>
            public ApiTypes.ModelLod model;
            public Vector3 center_pos;
            public int[] model_idxs;
            public Vector3 field_vec;
            public BoundingFrustum frustum;
            /// <summary>
            /// List owned by renderAsteroidsGroup; Invoke appends passing indices and
            /// renderAsteroidsGroup reads them after the iteration.
            /// </summary>
            public List<int> filtered;

            internal VisibleAsteroidIterator(int model_idx, ApiTypes.ModelLod model, Vector3 center_pos, int[] model_idxs, Vector3 field_vec, BoundingFrustum frustum, List<int> filtered)
            {
                this.model_idx = model_idx;
                this.model = model;
                this.center_pos = center_pos;
                this.model_idxs = model_idxs;
                this.field_vec = field_vec;
                this.frustum = frustum;
                this.filtered = filtered;
            }

            public override Unit Invoke(int i, int rank, BoundingSphere bsph)
            {
                // A negative rank excludes the asteroid before any geometry is computed.
                if (rank >= 0 && this.model_idxs[i] == this.model_idx)
                {
                    Vector3 posVec = bsph.Center - this.center_pos;
                    Vector3 wbsph_pos_vec = WarpCoord.warp(this.field_vec, posVec);
                    // The sphere is rebuilt at its wrapped, camera-relative centre with its
                    // original radius, so it lives in the same space as the frustum built from
                    // view and projection.
                    BoundingSphere wbsph = new BoundingSphere(wbsph_pos_vec, bsph.Radius);
                    ContainmentType containment = this.frustum.Contains(wbsph);
                    // `distance_squared` is compared against a squared length, so it must hold a squared
                    // distance.
                    if (containment != ContainmentType.Disjoint && wbsph_pos_vec.LengthSquared() < this.model.distance_squared)
                    {
                        this.filtered.Add(i);
                    }
                }
                // null is the F# unit value returned by this callback.
                return null;
            }
        }

        internal partial class AsteroidGroupIterator : OptimizedClosures.FSharpFunc<int, ApiTypes.ModelLod[], Texture2D, Unit>
        {
            /// <summary>
            /// Every renderAsteroids argument except the model and texture arrays is captured here;
            /// those two arrive one entry per Invoke.
            /// </summary>
            public Matrix view;
            public Matrix projection;
            public float field_size;
            public Vector3 center_pos;
            /// <summary>
            /// Passed on to renderAsteroidsGroup as diffuse_factor.
            /// </summary>
            public float factor;
            public Vector3 ambient_light;
            public BoundingSphere[] bsph;
            public Quaternion[] wpos;
            public Vector3[] colors;
            public int[] rank;
            public int[] model_idxs;

            internal AsteroidGroupIterator(Matrix view, Matrix projection, float field_size, Vector3 center_pos, float factor, Vector3 ambient_light, BoundingSphere[] bsph, Quaternion[] wpos, Vector3[] colors, int[] rank, int[] model_idxs)
            {
                this.view = view;
                this.projection = projection;
                this.field_size = field_size;
                this.center_pos = center_pos;
                this.factor = factor;
                this.ambient_light = ambient_light;
                this.bsph = bsph;
                this.wpos = wpos;
                this.colors = colors;
                this.rank = rank;
                this.model_idxs = model_idxs;
            }

            /// <summary>
            /// Draws the asteroids of one model with each of its levels of detail in turn.
            /// </summary>
            public override Unit Invoke(int model_idx, ApiTypes.ModelLod[] lods, Texture2D texture)
            {
                // Each level of detail draws with its own distance limit and shares the texture of
                // its model.
                foreach (ApiTypes.ModelLod lod in lods)
                {
                    Render.renderAsteroidsGroup(model_idx, lod, texture, this.view, this.projection, this.field_size, this.center_pos, this.factor, this.ambient_light, this.bsph, this.wpos, this.colors, this.rank, this.model_idxs);
                }
                return null;
            }
        }

        /// <summary>
        /// Keeps a fireball only when WarpCoord.distSq between the fireball and the camera position
        /// is above 50; a value of exactly 50 is dropped.
        /// </summary>
        [Serializable]
        internal class FireballDistanceFilter : FSharpFunc<Fireball.State, bool>
        {
            public Vector3 center_pos;
            public Vector3 field_vec;

            internal FireballDistanceFilter(Vector3 center_pos, Vector3 field_vec)
            {
                this.center_pos = center_pos;
                this.field_vec = field_vec;
            }

            public override bool Invoke(Fireball.State fb)
            {
                return WarpCoord.distSq(this.field_vec, fb.pos, this.center_pos) > 50f;
            }
        }

        /// <summary>
        /// Sets only World and returns the same effect, so the projection, view and texture that
        /// renderFireballs set earlier stay in place.
        /// </summary>
        [Serializable]
        internal class FireballWorldSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Matrix world;

            internal FireballWorldSetter(Matrix world)
            {
                this.world = world;
            }

            public override BasicEffect Invoke(BasicEffect effect)
            {
                effect.World = this.world;
                return effect;
            }
        }

        /// <summary>
        /// Sets Projection and then calls the inner setter, so an inner step that also set
        /// Projection would override it.
        /// </summary>
        [Serializable]
        internal class MissileProjectionSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            public Matrix projection;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> g;

            internal MissileProjectionSetter(Matrix projection, FSharpFunc<BasicEffect, BasicEffect> g)
            {
                this.projection = projection;
                this.g = g;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                FSharpFunc<BasicEffect, BasicEffect> next = this.g;
                x.Projection = this.projection;
                return next.Invoke(x);
            }
        }

        /// <summary>
        /// Sets light 0 along the light_dir property, read at each call, with the stored colour.
        /// </summary>
        [Serializable]
        internal class MissileLightSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Vector3 color;

            internal MissileLightSetter(Vector3 color)
            {
                this.color = color;
            }

            public override BasicEffect Invoke(BasicEffect effect)
            {
                return Graphics.setLight0(Render.light_dir, this.color, effect);
            }
        }

        /// <summary>
        /// Runs f and then g on the same effect. In renderMissiles, f is the projection-and-colour
        /// step and g is the light step.
        /// </summary>
        [Serializable]
        internal class MissileEffectComposer : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> g;

            internal MissileEffectComposer(FSharpFunc<BasicEffect, BasicEffect> f, FSharpFunc<BasicEffect, BasicEffect> g)
            {
                this.f = f;
                this.g = g;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                return this.g.Invoke(this.f.Invoke(x));
            }
        }

        /// <summary>
        /// Runs the inner chain and then sets AmbientLightColor from the ambient property,
        /// overriding any ambient colour the inner chain set.
        /// </summary>
        [Serializable]
        internal class MissileAmbientSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;

            internal MissileAmbientSetter(FSharpFunc<BasicEffect, BasicEffect> f)
            {
                this.f = f;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                BasicEffect effect = this.f.Invoke(x);
                effect.AmbientLightColor = Render.ambient_light;
                return effect;
            }
        }

        /// <summary>
        /// Outermost step of the missile chain: it runs everything inside first and enables
        /// lighting last.
        /// </summary>
        [Serializable]
        internal class MissileLightingEnabler : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;

            internal MissileLightingEnabler(FSharpFunc<BasicEffect, BasicEffect> f)
            {
                this.f = f;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                BasicEffect effect = this.f.Invoke(x);
                effect.LightingEnabled = true;
                return effect;
            }
        }

        /// <summary>
        /// Sets light 0 along light_dir with the stored colour; it is the innermost step of each
        /// ship's chain.
        /// </summary>
        [Serializable]
        internal class ShipLightSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Vector3 color;

            internal ShipLightSetter(Vector3 color)
            {
                this.color = color;
            }

            public override BasicEffect Invoke(BasicEffect effect)
            {
                return Graphics.setLight0(Render.light_dir, this.color, effect);
            }
        }

        /// <summary>
        /// Sets Projection first and then runs the inner light setter.
        /// </summary>
        [Serializable]
        internal class ShipProjectionSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            public Matrix projection;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> g;

            internal ShipProjectionSetter(Matrix projection, FSharpFunc<BasicEffect, BasicEffect> g)
            {
                this.projection = projection;
                this.g = g;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                FSharpFunc<BasicEffect, BasicEffect> next = this.g;
                x.Projection = this.projection;
                return next.Invoke(x);
            }
        }

        /// <summary>
        /// Runs the inner chain, then sets the ambient property as the ambient colour.
        /// </summary>
        [Serializable]
        internal class ShipAmbientSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;

            internal ShipAmbientSetter(FSharpFunc<BasicEffect, BasicEffect> f)
            {
                this.f = f;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                BasicEffect effect = this.f.Invoke(x);
                effect.AmbientLightColor = Render.ambient_light;
                return effect;
            }
        }

        /// <summary>
        /// Outermost step of the ship chain; lighting is enabled after the projection, light and
        /// ambient settings.
        /// </summary>
        [Serializable]
        internal class ShipLightingEnabler : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;

            internal ShipLightingEnabler(FSharpFunc<BasicEffect, BasicEffect> f)
            {
                this.f = f;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                BasicEffect effect = this.f.Invoke(x);
                effect.LightingEnabled = true;
                return effect;
            }
        }

        /// <summary>
        /// Draws the ship at each index except `skip`. The full effect chain is rebuilt and applied
        /// for every drawn ship, since each ship comes with its own model.
        /// </summary>
        [Serializable]
        internal class ShipIterator : OptimizedClosures.FSharpFunc<int, Tuple<Model, Ship.State>, Unit>
        {
            public Matrix view;
            public Matrix projection;
            public int skip;
            public Vector3 center_pos;
            public Vector3 field_vec;

            internal ShipIterator(Matrix view, Matrix projection, int skip, Vector3 center_pos, Vector3 field_vec)
            {
                this.view = view;
                this.projection = projection;
                this.skip = skip;
                this.center_pos = center_pos;
                this.field_vec = field_vec;
            }

            public override Unit Invoke(int i, Tuple<Model, Ship.State> tupledArg)
            {
                Model model = tupledArg.Item1;
                Ship.State ship = tupledArg.Item2;
                if (i != this.skip)
                {
                    FSharpFunc<BasicEffect, BasicEffect> setColor;
                    FSharpFunc<BasicEffect, BasicEffect> setProj;
                    Vector3 colorFPP = Vector3.One;
                    FSharpFunc<BasicEffect, BasicEffect> setLight = new Render.ShipLightSetter(colorFPP);
                    setProj = new Render.ShipProjectionSetter(this.projection, setLight);
                    setColor = new Render.ShipAmbientSetter(setProj);
                    // The shared settings go on first; setMatrices below then adds this ship's
                    // view and world to the same effects.
                    Graphics.setModelEffect<BasicEffect>(new Render.ShipLightingEnabler(setColor), model);
                    // Wrapped offset from the camera position, as used for every other field
                    // object.
                    Vector3 world_pos = WarpCoord.warp(this.field_vec, ship.physx.pos - this.center_pos);
                    // Unlike missiles, ships are drawn at the full value in `radius`, without dividing
                    // by 4.
                    Matrix smat = Matrix.CreateScale(ship.props.radius);
                    Matrix maty = Matrix.CreateWorld(world_pos, ship.direction, ship.up);
                    Graphics.setModelEffect<BasicEffect>(Graphics.setMatrices(this.view, smat * maty), model);
                    Graphics.drawModel(model);
                    return null;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Sets the diffuse colour. The markers pass white, so the texture colours are multiplied
        /// by 1.
        /// </summary>
        [Serializable]
        internal class MarkerDiffuseSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Vector3 color;

            internal MarkerDiffuseSetter(Vector3 color)
            {
                this.color = color;
            }

            public override BasicEffect Invoke(BasicEffect effect)
            {
                effect.DiffuseColor = this.color;
                return effect;
            }
        }

        /// <summary>
        /// Sets the marker texture and turns texturing on; renderFireballs also turns it on for the
        /// same shared effect.
        /// </summary>
        internal class MarkerTextureSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Texture2D texture;

            internal MarkerTextureSetter(Texture2D texture)
            {
                this.texture = texture;
            }

            public override BasicEffect Invoke(BasicEffect effect)
            {
                effect.Texture = this.texture;
                effect.TextureEnabled = true;
                return effect;
            }
        }

        /// <summary>
        /// Runs f and then g. For markers, this applies the diffuse colour before the texture.
        /// </summary>
        [Serializable]
        internal class MarkerColorComposer : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> g;

            internal MarkerColorComposer(FSharpFunc<BasicEffect, BasicEffect> f, FSharpFunc<BasicEffect, BasicEffect> g)
            {
                this.f = f;
                this.g = g;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                return this.g.Invoke(this.f.Invoke(x));
            }
        }

        /// <summary>
        /// Runs f and then g. For markers, this applies the colour and texture steps before view
        /// and world.
        /// </summary>
        [Serializable]
        internal class MarkerMatricesComposer : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> g;

            internal MarkerMatricesComposer(FSharpFunc<BasicEffect, BasicEffect> f, FSharpFunc<BasicEffect, BasicEffect> g)
            {
                this.f = f;
                this.g = g;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                return this.g.Invoke(this.f.Invoke(x));
            }
        }

        /// <summary>
        /// Runs the inner chain first and sets Projection afterwards, the reverse of
        /// MissileProjectionSetter, so its projection overrides any the chain set.
        /// </summary>
        [Serializable]
        internal class MarkerProjectionSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Matrix projection;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;

            internal MarkerProjectionSetter(Matrix projection, FSharpFunc<BasicEffect, BasicEffect> f)
            {
                this.projection = projection;
                this.f = f;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                BasicEffect effect = this.f.Invoke(x);
                effect.Projection = this.projection;
                return effect;
            }
        }

        /// <summary>
        /// Calls renderShipMarker for each ship except index `skip`, sharing one frustum, quad and
        /// texture across all calls.
        /// </summary>
        internal class ShipMarkerIterator : OptimizedClosures.FSharpFunc<int, Ship.State, Unit>
        {
            public GraphicsDevice dev;
            public Texture2D texture;
            public Matrix view;
            public Matrix projection;
            public int skip;
            public Vector3 pos;
            public Tuple<VertexPositionNormalTexture[], int[], VertexDeclaration, BasicEffect> quad;
            public Vector3 V;
            public BoundingFrustum frustum;

            internal ShipMarkerIterator(GraphicsDevice dev, Texture2D texture, Matrix view, Matrix projection, int skip, Vector3 pos, Tuple<VertexPositionNormalTexture[], int[], VertexDeclaration, BasicEffect> quad, Vector3 V, BoundingFrustum frustum)
            {
                this.dev = dev;
                this.texture = texture;
                this.view = view;
                this.projection = projection;
                this.skip = skip;
                this.pos = pos;
                this.quad = quad;
                this.V = V;
                this.frustum = frustum;
            }

            public override Unit Invoke(int i, Ship.State ship)
            {
                if (i != this.skip)
                {
                    Render.renderShipMarker(this.dev, this.quad, this.texture, this.view, this.projection, this.pos, this.V, this.frustum, ship);
                    return null;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Point test against the frustum; a point on the boundary counts as inside because only
        /// Disjoint is rejected.
        /// </summary>
        [Serializable]
        internal class FrustumContainsFilter : FSharpFunc<Vector3, bool>
        {
            public BoundingFrustum frustum;

            internal FrustumContainsFilter(BoundingFrustum frustum)
            {
                this.frustum = frustum;
            }

            public override bool Invoke(Vector3 pos)
            {
                ContainmentType containment = this.frustum.Contains(pos);
                return containment != ContainmentType.Disjoint;
            }
        }

        /// <summary>
        /// Record of the seven powerup colours in this order: full shield, fast cooldown, fast
        /// fireball, multiple fire, large fireball, laser, missiles. renderPowerups and
        /// hashPowerupColors read the internal fields directly. Equality and hashing cover all
        /// seven colours.
        /// </summary>
        [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class PowerupColors : IEquatable<PowerupColors>, IStructuralEquatable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Microsoft.Xna.Framework.Color fullShieldColor;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Microsoft.Xna.Framework.Color fastCoolDownColor;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Microsoft.Xna.Framework.Color fastFireballColor;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Microsoft.Xna.Framework.Color multipleFireColor;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Microsoft.Xna.Framework.Color largeFireballColor;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Microsoft.Xna.Framework.Color laserColor;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Microsoft.Xna.Framework.Color missilesColor;

            /// <summary>
            /// The public properties drop the Color suffix; the index in each mapping attribute
            /// gives the field's position in the record.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Microsoft.Xna.Framework.Color fullShield { get { return this.fullShieldColor; } }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public Microsoft.Xna.Framework.Color fastCoolDown { get { return this.fastCoolDownColor; } }
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public Microsoft.Xna.Framework.Color fastFireball { get { return this.fastFireballColor; } }
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public Microsoft.Xna.Framework.Color multipleFire { get { return this.multipleFireColor; } }
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public Microsoft.Xna.Framework.Color largeFireball { get { return this.largeFireballColor; } }
            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public Microsoft.Xna.Framework.Color laser { get { return this.laserColor; } }
            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public Microsoft.Xna.Framework.Color missiles { get { return this.missilesColor; } }

            /// <summary>
            /// Stores the arguments in the same order as the fields.
            /// </summary>
            public PowerupColors(Microsoft.Xna.Framework.Color fullShield, Microsoft.Xna.Framework.Color fastCoolDown, Microsoft.Xna.Framework.Color fastFireball, Microsoft.Xna.Framework.Color multipleFire, Microsoft.Xna.Framework.Color largeFireball, Microsoft.Xna.Framework.Color laser, Microsoft.Xna.Framework.Color missiles)
            {
                this.fullShieldColor = fullShield;
                this.fastCoolDownColor = fastCoolDown;
                this.fastFireballColor = fastFireball;
                this.multipleFireColor = multipleFire;
                this.largeFireballColor = largeFireball;
                this.laserColor = laser;
                this.missilesColor = missiles;
            }

            /// <summary>
            /// The `this != null` test always passes in C#.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    // The hash comes from hashPowerupColors, using the comparer supplied by the
                    // caller.
                    return Render.hashPowerupColors(comp, this, null);
                }
                return 0;
            }

            /// <summary>
            /// Hashes with F#'s generic equality comparer.
            /// </summary>
            public override sealed int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares with the given comparer, one field at a time in declaration order, stopping
            /// at the first mismatch. An obj that is null or not a PowerupColors gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this == null)
                {
                    return obj == null;
                }
                PowerupColors other = obj as PowerupColors;
                if (other != null)
                {
                    if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, this.fullShieldColor, other.fullShieldColor))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, this.fastCoolDownColor, other.fastCoolDownColor))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, this.fastFireballColor, other.fastFireballColor))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, this.multipleFireColor, other.multipleFireColor))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, this.largeFireballColor, other.largeFireballColor))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, this.laserColor, other.laserColor))
                    {
                        return false;
                    }
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Color>(comp, this.missilesColor, other.missilesColor);
                }
                return false;
            }

            /// <summary>
            /// Compares all seven colours with F# ER equality, stopping at the first mismatch; a
            /// null argument gives false.
            /// </summary>
            public bool Equals(PowerupColors obj)
            {
                if (this == null)
                {
                    return obj == null;
                }
                if (obj != null)
                {
                    if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Color>(this.fullShieldColor, obj.fullShieldColor))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Color>(this.fastCoolDownColor, obj.fastCoolDownColor))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Color>(this.fastFireballColor, obj.fastFireballColor))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Color>(this.multipleFireColor, obj.multipleFireColor))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Color>(this.largeFireballColor, obj.largeFireballColor))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Color>(this.laserColor, obj.laserColor))
                    {
                        return false;
                    }
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Color>(this.missilesColor, obj.missilesColor);
                }
                return false;
            }

            /// <summary>
            /// Object equality delegates to the typed Equals; a null or foreign object gives false.
            /// </summary>
            public override sealed bool Equals(object obj)
            {
                PowerupColors other = obj as PowerupColors;
                if (other != null)
                {
                    return this.Equals(other);
                }
                return false;
            }
        }

        /// <summary>
        /// Sets light 0 along light_dir with the stored colour; it is the innermost step of the
        /// shared powerup chain.
        /// </summary>
        [Serializable]
        internal class PowerupLightSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Vector3 color;

            internal PowerupLightSetter(Vector3 color)
            {
                this.color = color;
            }

            public override BasicEffect Invoke(BasicEffect effect)
            {
                return Graphics.setLight0(Render.light_dir, this.color, effect);
            }
        }

        /// <summary>
        /// Sets Projection first and then runs the inner light setter.
        /// </summary>
        [Serializable]
        internal class PowerupProjectionSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            public Matrix projection;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> g;

            internal PowerupProjectionSetter(Matrix projection, FSharpFunc<BasicEffect, BasicEffect> g)
            {
                this.projection = projection;
                this.g = g;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                FSharpFunc<BasicEffect, BasicEffect> next = this.g;
                x.Projection = this.projection;
                return next.Invoke(x);
            }
        }

        /// <summary>
        /// Runs the inner chain, then sets the ambient property as the ambient colour.
        /// </summary>
        [Serializable]
        internal class PowerupAmbientSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;

            internal PowerupAmbientSetter(FSharpFunc<BasicEffect, BasicEffect> f)
            {
                this.f = f;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                BasicEffect effect = this.f.Invoke(x);
                effect.AmbientLightColor = Render.ambient_light;
                return effect;
            }
        }

        /// <summary>
        /// Outermost step of the shared powerup chain; lighting is enabled last.
        /// </summary>
        [Serializable]
        internal class PowerupLightingEnabler : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;

            internal PowerupLightingEnabler(FSharpFunc<BasicEffect, BasicEffect> f)
            {
                this.f = f;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                BasicEffect effect = this.f.Invoke(x);
                effect.LightingEnabled = true;
                return effect;
            }
        }

        /// <summary>
        /// Runs f0 first and f second. renderPowerup passes the colour setter as f and the matrix
        /// setter as f0.
        /// </summary>
        [Serializable]
        internal class PowerupEffectComposer : FSharpFunc<BasicEffect, BasicEffect>
        {
            public FSharpFunc<BasicEffect, BasicEffect> f;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f0;

            internal PowerupEffectComposer(FSharpFunc<BasicEffect, BasicEffect> f, FSharpFunc<BasicEffect, BasicEffect> f0)
            {
                this.f = f;
                this.f0 = f0;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                return this.f.Invoke(this.f0.Invoke(x));
            }
        }

        /// <summary>
        /// Keeps only options that are present; None is null at run time.
        /// </summary>
        [Serializable]
        internal class MissileOptionFilter : FSharpFunc<FSharpOption<Missile.State>, bool>
        {
            internal MissileOptionFilter()
            {
            }

            public override bool Invoke(FSharpOption<Missile.State> option)
            {
                return (object)option != null;
            }
        }

        /// <summary>
        /// Sets projection and uses the shake matrix alone as the view, so the cockpit stays fixed
        /// to the camera.
        /// </summary>
        [Serializable]
        internal class CockpitProjectionViewSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            public Matrix projection;
            public Matrix shaking;

            internal CockpitProjectionViewSetter(Matrix projection, Matrix shaking)
            {
                this.projection = projection;
                this.shaking = shaking;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                x.Projection = this.projection;
                x.View = this.shaking;
                return x;
            }
        }

        /// <summary>
        /// Sets only World, to the cockpit placement in front of the camera.
        /// </summary>
        [Serializable]
        internal class CockpitWorldSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Matrix world;

            internal CockpitWorldSetter(Matrix world)
            {
                this.world = world;
            }

            public override BasicEffect Invoke(BasicEffect effect)
            {
                effect.World = this.world;
                return effect;
            }
        }

        /// <summary>
        /// Runs the projection-and-view step, then the world step.
        /// </summary>
        [Serializable]
        internal class CockpitWorldComposer : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> g;

            internal CockpitWorldComposer(FSharpFunc<BasicEffect, BasicEffect> f, FSharpFunc<BasicEffect, BasicEffect> g)
            {
                this.f = f;
                this.g = g;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                return this.g.Invoke(this.f.Invoke(x));
            }
        }

        /// <summary>
        /// Sets light 0 with the given direction and colour instead of the shared light_dir.
        /// </summary>
        [Serializable]
        internal class CockpitLightSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Vector3 direction;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Vector3 color;

            internal CockpitLightSetter(Vector3 direction, Vector3 color)
            {
                this.direction = direction;
                this.color = color;
            }

            public override BasicEffect Invoke(BasicEffect effect)
            {
                return Graphics.setLight0(this.direction, this.color, effect);
            }
        }

        /// <summary>
        /// Runs all matrix steps before the light step.
        /// </summary>
        [Serializable]
        internal class CockpitLightComposer : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> g;

            internal CockpitLightComposer(FSharpFunc<BasicEffect, BasicEffect> f, FSharpFunc<BasicEffect, BasicEffect> g)
            {
                this.f = f;
                this.g = g;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                return this.g.Invoke(this.f.Invoke(x));
            }
        }

        /// <summary>
        /// Enables lighting after the matrices and light 0 have been set.
        /// </summary>
        [Serializable]
        internal class CockpitLightingEnabler : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;

            internal CockpitLightingEnabler(FSharpFunc<BasicEffect, BasicEffect> f)
            {
                this.f = f;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                BasicEffect effect = this.f.Invoke(x);
                effect.LightingEnabled = true;
                return effect;
            }
        }

        /// <summary>
        /// Outermost cockpit step; it asks for per-pixel lighting after everything else has been
        /// applied.
        /// </summary>
        [Serializable]
        internal class CockpitPerPixelLightingEnabler : FSharpFunc<BasicEffect, BasicEffect>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BasicEffect, BasicEffect> f;

            internal CockpitPerPixelLightingEnabler(FSharpFunc<BasicEffect, BasicEffect> f)
            {
                this.f = f;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                BasicEffect effect = this.f.Invoke(x);
                effect.PreferPerPixelLighting = true;
                return effect;
            }
        }
    }
}
