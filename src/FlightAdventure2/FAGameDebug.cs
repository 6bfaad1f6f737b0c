/*
 * Draws on-screen text diagnostics: the surface quads around the camera, multiplayer reset state
 * for the local and opponent aircraft, which wheels touch the ground, and a few physics values.
 * Each method only reads fields of the camera, terrain, aircraft, aircraftOpponent and
 * multiplayerObject. Each writes lines of text through spriteBatch with hud.spriteFont at scale
 * 0.5, rotation 0, zero origin and layer depth 0.1, and changes no game state. None of them call
 * Begin or End, so a caller must invoke them while spriteBatch is between Begin and End. The
 * methods are independent of each other and can be called in any order or combination.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
	public partial class FAGame : Microsoft.Xna.Framework.Game
	{
        /*
        * Displays surface quad debugging information
        */
        private void DrawDebugSurface()
        {
            // What to draw information around
            int cQuadX = 0;
            // cQuadX and cQuadY are the offset of the shown surface quad from the one under the
            // camera, each in [-1,1]. The offset picks the neighbour and also shifts that quad's
            // text block by 400 pixels per step in X and 250 in Y. The nine blocks therefore form
            // a 3x3 grid whose centre block starts at (600, 350).
            int cQuadY = 0;

            // Get quad coordinate
            float tempx = camera.cameraPosition.X % 512;                            // Camera X position inside current world quad [0,511]
            // Z is shifted by 8 * 1024 = 8192 before the remainder is taken, so Z values from
            // -8192 upward give a non-negative position; X gets no shift. C# % on floats keeps the
            // sign of the dividend, so a negative input gives a negative remainder rather than a
            // value in [0,511].
            float tempy = (camera.cameraPosition.Z + 8 * 1024) % 512;          // Camera Z position inside current world quad [0,511]
            // Subtracting the remainder leaves a multiple of 512, so the division yields the whole
            // quad index. Example: X = 1300 gives tempx = 276 and (1300 - 276) / 512 = 2. Z =
            // -7000 shifts to 1192, gives tempy = 168, and (1192 - 168) / 512 = 2.
            int curquadx = Convert.ToInt32((camera.cameraPosition.X - tempx) / 512);       // Current quad X position at camera [0,15]
            int curquady = Convert.ToInt32((camera.cameraPosition.Z + 8 * 1024 - tempy) / 512);       // Current quad Y position at camera [0,15]


            // The clamps keep both indices in [0,15] whatever the camera position. For example, X
            // = -600 gives tempx = -88 and an index of (-600 + 88) / 512 = -1, which becomes 0. X
            // = 8192 gives index 16, which becomes 15.
            if (curquadx < 0) curquadx = 0;
            if (curquadx > 15) curquadx = 15;
            if (curquady < 0) curquady = 0;
            if (curquady > 15) curquady = 15;

            // Integer division by 2 maps the world quad index [0,15] to a surface index [0,7], so
            // two world quads per axis share one surface quad here. Adding the offset steps to a
            // neighbour, so requested indices run from -1 to 8. In the example above, world quad
            // (2,2) maps to surface quad (1,1), and this first block shows it.
            SurfaceQuad quad = terrain.surface.GetSurfaceQuad(curquadx / 2 + cQuadX, curquady / 2 + cQuadY);

            spriteBatch.DrawString(hud.spriteFont, "Status: " + quad.status.ToString(),
             new Vector2(600 + cQuadX * 400, 350 + cQuadY * 250),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldX: " + quad.WorldQuadX.ToString(),
               new Vector2(600 + cQuadX * 400, 370 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldY: " + quad.WorldQuadY.ToString(),
               new Vector2(600 + cQuadX * 400, 390 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "TextAvail: " + quad.TextureAvailable.ToString(),
              new Vector2(600 + cQuadX * 400, 410 + cQuadY * 250),
              Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Dummy: " + quad.dummy.ToString(),
                new Vector2(600 + cQuadX * 400, 430 + cQuadY * 250),
                Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);


            // The right neighbour, offset (1,0), is drawn 400 pixels right of the centre, at
            // (1000, 350). Each following block repeats the same five lines with the next offset,
            // going round the centre: (1,1), (0,1), (-1,1), (-1,0), (-1,-1), (0,-1), (1,-1).
            cQuadX = 1;
            cQuadY = 0;
            quad = terrain.surface.GetSurfaceQuad(curquadx / 2 + cQuadX, curquady / 2 + cQuadY);
            spriteBatch.DrawString(hud.spriteFont, "Status: " + quad.status.ToString(),
             new Vector2(600 + cQuadX * 400, 350 + cQuadY * 250),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldX: " + quad.WorldQuadX.ToString(),
               new Vector2(600 + cQuadX * 400, 370 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldY: " + quad.WorldQuadY.ToString(),
               new Vector2(600 + cQuadX * 400, 390 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "TextAvail: " + quad.TextureAvailable.ToString(),
              new Vector2(600 + cQuadX * 400, 410 + cQuadY * 250),
              Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Dummy: " + quad.dummy.ToString(),
                new Vector2(600 + cQuadX * 400, 430 + cQuadY * 250),
                Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);


            // Offset (1,1) puts the block at (1000, 600). A positive Y offset is drawn lower on
            // screen, so screen rows follow increasing surface Y downward.
            cQuadX = 1;
            cQuadY = 1;
            quad = terrain.surface.GetSurfaceQuad(curquadx / 2 + cQuadX, curquady / 2 + cQuadY);
            spriteBatch.DrawString(hud.spriteFont, "Status: " + quad.status.ToString(),
             new Vector2(600 + cQuadX * 400, 350 + cQuadY * 250),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldX: " + quad.WorldQuadX.ToString(),
               new Vector2(600 + cQuadX * 400, 370 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldY: " + quad.WorldQuadY.ToString(),
               new Vector2(600 + cQuadX * 400, 390 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "TextAvail: " + quad.TextureAvailable.ToString(),
              new Vector2(600 + cQuadX * 400, 410 + cQuadY * 250),
              Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Dummy: " + quad.dummy.ToString(),
                new Vector2(600 + cQuadX * 400, 430 + cQuadY * 250),
                Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);


            // Offset (0,1) is the quad below the centre in the grid, drawn at (600, 600).
            cQuadX = 0;
            cQuadY = 1;
            quad = terrain.surface.GetSurfaceQuad(curquadx / 2 + cQuadX, curquady / 2 + cQuadY);
            spriteBatch.DrawString(hud.spriteFont, "Status: " + quad.status.ToString(),
             new Vector2(600 + cQuadX * 400, 350 + cQuadY * 250),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldX: " + quad.WorldQuadX.ToString(),
               new Vector2(600 + cQuadX * 400, 370 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldY: " + quad.WorldQuadY.ToString(),
               new Vector2(600 + cQuadX * 400, 390 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "TextAvail: " + quad.TextureAvailable.ToString(),
              new Vector2(600 + cQuadX * 400, 410 + cQuadY * 250),
              Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Dummy: " + quad.dummy.ToString(),
                new Vector2(600 + cQuadX * 400, 430 + cQuadY * 250),
                Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // Offset (-1,1) is drawn at (200, 600). When the camera's surface index is 0, the call
            // asks GetSurfaceQuad for index -1.
            cQuadX = -1;
            cQuadY = 1;
            quad = terrain.surface.GetSurfaceQuad(curquadx / 2 + cQuadX, curquady / 2 + cQuadY);
            spriteBatch.DrawString(hud.spriteFont, "Status: " + quad.status.ToString(),
             new Vector2(600 + cQuadX * 400, 350 + cQuadY * 250),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldX: " + quad.WorldQuadX.ToString(),
               new Vector2(600 + cQuadX * 400, 370 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldY: " + quad.WorldQuadY.ToString(),
               new Vector2(600 + cQuadX * 400, 390 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "TextAvail: " + quad.TextureAvailable.ToString(),
              new Vector2(600 + cQuadX * 400, 410 + cQuadY * 250),
              Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Dummy: " + quad.dummy.ToString(),
                new Vector2(600 + cQuadX * 400, 430 + cQuadY * 250),
                Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);


            // Offset (-1,0) is the left neighbour, drawn at (200, 350).
            cQuadX = -1;
            cQuadY = 0;
            quad = terrain.surface.GetSurfaceQuad(curquadx / 2 + cQuadX, curquady / 2 + cQuadY);
            spriteBatch.DrawString(hud.spriteFont, "Status: " + quad.status.ToString(),
             new Vector2(600 + cQuadX * 400, 350 + cQuadY * 250),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldX: " + quad.WorldQuadX.ToString(),
               new Vector2(600 + cQuadX * 400, 370 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldY: " + quad.WorldQuadY.ToString(),
               new Vector2(600 + cQuadX * 400, 390 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "TextAvail: " + quad.TextureAvailable.ToString(),
              new Vector2(600 + cQuadX * 400, 410 + cQuadY * 250),
              Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Dummy: " + quad.dummy.ToString(),
                new Vector2(600 + cQuadX * 400, 430 + cQuadY * 250),
                Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);


            // Offset (-1,-1) is the top-left block of the grid, drawn at (200, 100).
            cQuadX = -1;
            cQuadY = -1;
            quad = terrain.surface.GetSurfaceQuad(curquadx / 2 + cQuadX, curquady / 2 + cQuadY);
            spriteBatch.DrawString(hud.spriteFont, "Status: " + quad.status.ToString(),
             new Vector2(600 + cQuadX * 400, 350 + cQuadY * 250),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldX: " + quad.WorldQuadX.ToString(),
               new Vector2(600 + cQuadX * 400, 370 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldY: " + quad.WorldQuadY.ToString(),
               new Vector2(600 + cQuadX * 400, 390 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "TextAvail: " + quad.TextureAvailable.ToString(),
              new Vector2(600 + cQuadX * 400, 410 + cQuadY * 250),
              Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Dummy: " + quad.dummy.ToString(),
                new Vector2(600 + cQuadX * 400, 430 + cQuadY * 250),
                Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // Offset (0,-1) is drawn directly above the centre block, at (600, 100).
            cQuadX = 0;
            cQuadY = -1;
            quad = terrain.surface.GetSurfaceQuad(curquadx / 2 + cQuadX, curquady / 2 + cQuadY);
            spriteBatch.DrawString(hud.spriteFont, "Status: " + quad.status.ToString(),
             new Vector2(600 + cQuadX * 400, 350 + cQuadY * 250),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldX: " + quad.WorldQuadX.ToString(),
               new Vector2(600 + cQuadX * 400, 370 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldY: " + quad.WorldQuadY.ToString(),
               new Vector2(600 + cQuadX * 400, 390 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "TextAvail: " + quad.TextureAvailable.ToString(),
              new Vector2(600 + cQuadX * 400, 410 + cQuadY * 250),
              Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Dummy: " + quad.dummy.ToString(),
                new Vector2(600 + cQuadX * 400, 430 + cQuadY * 250),
                Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // Offset (1,-1) is drawn at (1000, 100) and completes the nine blocks of the 3x3 grid.
            cQuadX = 1;
            cQuadY = -1;
            quad = terrain.surface.GetSurfaceQuad(curquadx / 2 + cQuadX, curquady / 2 + cQuadY);
            spriteBatch.DrawString(hud.spriteFont, "Status: " + quad.status.ToString(),
             new Vector2(600 + cQuadX * 400, 350 + cQuadY * 250),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldX: " + quad.WorldQuadX.ToString(),
               new Vector2(600 + cQuadX * 400, 370 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "WorldY: " + quad.WorldQuadY.ToString(),
               new Vector2(600 + cQuadX * 400, 390 + cQuadY * 250),
               Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "TextAvail: " + quad.TextureAvailable.ToString(),
              new Vector2(600 + cQuadX * 400, 410 + cQuadY * 250),
              Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Dummy: " + quad.dummy.ToString(),
                new Vector2(600 + cQuadX * 400, 430 + cQuadY * 250),
                Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        }

        /*
        * Displays debugging information for multiplayer reset logic
        * on landing vs crash when runway reset.
        */
        private void DrawDebugMultiplayerReset(GameTime gameTime)
        {
            // The top two black lines show whether multiplayerObject reports a session and the
            // value of its Host member. Below them, red rows 20 pixels apart list the local
            // aircraft's reset data at X = 10 and the same fields of aircraftOpponent at X = 800.
            // Matching rows of the two columns hold the same field, so they can be compared side
            // by side.
            spriteBatch.DrawString(hud.spriteFont, "Session: " + multiplayerObject.SessionExists().ToString(),
             new Vector2(10, 10),
             Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Host: " + multiplayerObject.Host.ToString(),
             new Vector2(10, 30),
             Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // Two reset-origin fields, lastResetOrigin and lastResetOrigin2, are shown in
            // consecutive rows at Y = 60 and 80.
            spriteBatch.DrawString(hud.spriteFont, "Last Reset Orig: " + aircraft.lastResetOrigin.ToString(),
             new Vector2(10, 60),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            spriteBatch.DrawString(hud.spriteFont, "2Last Reset Orig: " + aircraft.lastResetOrigin2.ToString(),
             new Vector2(10, 80),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // lastStartPosition is printed as a whole through its ToString. The vector
            // lastStartPositoinVector is shown component by component in the following rows.
            spriteBatch.DrawString(hud.spriteFont, "Last StartPosition: " + aircraft.lastStartPosition.ToString(),
             new Vector2(10, 100),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // The X, Y and Z components get their own rows at Y = 120, 140 and 160, each formatted
            // with float ToString.
            spriteBatch.DrawString(hud.spriteFont, "Last StartPos X: " + aircraft.lastStartPositoinVector.X.ToString(),
             new Vector2(10, 120),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Last StartPos Y: " + aircraft.lastStartPositoinVector.Y.ToString(),
             new Vector2(10, 140),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Last StartPos Z: " + aircraft.lastStartPositoinVector.Z.ToString(),
             new Vector2(10, 160),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // physicsTicks closes the local column at Y = 180.
            spriteBatch.DrawString(hud.spriteFont, "PhysicsTicks: " + aircraft.physicsTicks.ToString(),
             new Vector2(10, 180),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);


            // The opponent column mirrors the local one row for row (60 to 180), reading the same
            // members from aircraftOpponent.
            spriteBatch.DrawString(hud.spriteFont, "Opp Last Reset Orig: " + aircraftOpponent.lastResetOrigin.ToString(),
             new Vector2(800, 60),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            spriteBatch.DrawString(hud.spriteFont, "Opp 2Last Reset Orig: " + aircraftOpponent.lastResetOrigin2.ToString(),
             new Vector2(800, 80),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            spriteBatch.DrawString(hud.spriteFont, "Opp Last StartPosition: " + aircraftOpponent.lastStartPosition.ToString(),
             new Vector2(800, 100),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            spriteBatch.DrawString(hud.spriteFont, "Opp Last StartPos X: " + aircraftOpponent.lastStartPositoinVector.X.ToString(),
             new Vector2(800, 120),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Opp Last StartPos Y: " + aircraftOpponent.lastStartPositoinVector.Y.ToString(),
             new Vector2(800, 140),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Opp Last StartPos Z: " + aircraftOpponent.lastStartPositoinVector.Z.ToString(),
             new Vector2(800, 160),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // This row reads physicsTicks from aircraftOpponent. Its label text matches the local
            // row, so only its X position of 800 tells the two apart.
            spriteBatch.DrawString(hud.spriteFont, "PhysicsTicks: " + aircraftOpponent.physicsTicks.ToString(),
             new Vector2(800, 180),
             Color.Red, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        }


        /*
        * Displays ground contact wheel debugging info
        */
        private void DrawDebugWheels(GameTime gameTime)
        {
            // Each line tests one bit of the integer eGroundContact. Masking with a GroundContact
            // flag and comparing the result with that flag gives True only when that bit is set.
            // For example, if eGroundContact held WheelRight | WheelCenter, WR and WC would show
            // True and WL False.
            spriteBatch.DrawString(hud.spriteFont, "WR: " + ((aircraft.physics.eGroundContact & ((int)ObroNex.Gear3W.GroundContact.WheelRight)) == (int)ObroNex.Gear3W.GroundContact.WheelRight).ToString(),
             new Vector2(10, 10),
             Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // The same mask test for WheelLeft is drawn in the row at Y = 30.
            spriteBatch.DrawString(hud.spriteFont, "WL: " + ((aircraft.physics.eGroundContact & ((int)ObroNex.Gear3W.GroundContact.WheelLeft)) == (int)ObroNex.Gear3W.GroundContact.WheelLeft).ToString(),
             new Vector2(10, 30),
             Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // The same mask test for WheelCenter is drawn in the row at Y = 50.
            spriteBatch.DrawString(hud.spriteFont, "WC: " + ((aircraft.physics.eGroundContact & ((int)ObroNex.Gear3W.GroundContact.WheelCenter)) == (int)ObroNex.Gear3W.GroundContact.WheelCenter).ToString(),
             new Vector2(10, 50),
             Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        }


        /*
        * Displays physics engine debugging information
        */
        private void DrawDebugPhysics(GameTime gameTime)
        {
            
            // Four black rows at Y = 10, 30, 50 and 70 show aircraft.physics.Position_wd.Y,
            // recHeight and bAdHack, and aircraft.templenght, as their ToString text. These rows
            // share the top-left positions used by DrawDebugWheels and by the first rows of
            // DrawDebugMultiplayerReset, so drawing more than one of them in a frame overlaps the
            // text.
            spriteBatch.DrawString(hud.spriteFont, "Y: " + aircraft.physics.Position_wd.Y.ToString(),
             new Vector2(10, 10),
             Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Height: " + aircraft.physics.recHeight.ToString(),
             new Vector2(10, 30),
             Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
			spriteBatch.DrawString(hud.spriteFont, "Hack: " + aircraft.physics.bAdHack.ToString(),
             new Vector2(10, 50),
             Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
			spriteBatch.DrawString(hud.spriteFont, "length: " + aircraft.templenght.ToString(),
             new Vector2(10, 70),
             Color.Black, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        }
	}
}
