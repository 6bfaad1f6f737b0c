// Writes blank placeholder art for the game, a stand-in for the content tools: every texture the
// game loads (except Aircraft\VDData_12, the physics data, written by PhysicsData), each one flat
// colour, sized as the code's source rectangles need.
using System;

namespace ContentWriter
{
    static class Textures
    {
        public static void Write(Output output)
        {
            // The UI atlas: HUD, menu pages and map markers take source rectangles from it (those
            // past its edge get its edge colour). Light and faint: menu pages draw it in layers
            // over their text (they sort by texture, and the font's comes first). The pages'
            // backdrop and header strip (UIPage.DrawMainBackground) are clear, so the text on a
            // page stands on its own background; the main menu's item frames (past the right edge,
            // over the top half) are whiter, so the colour it gives them marks the chosen one.
            byte[] atlas = new byte[1024 * 1024 * 4];
            for (int i = 0; i < atlas.Length; i += 4)
            {
                int x = i / 4 % 1024, y = i / 4 / 1024;
                bool clear = (x >= 770 && x < 820 && y >= 555 && y < 605) || (x >= 754 && x < 1021 && y >= 681 && y < 773);
                bool frame = x == 1023 && y < 531;
                atlas[i] = (byte)(frame ? 255 : 210); atlas[i + 1] = (byte)(frame ? 255 : 215); atlas[i + 2] = (byte)(frame ? 255 : 225);
                atlas[i + 3] = (byte)(clear ? 0 : frame ? 110 : 56);
            }
            output.Write("Instruments_P51_6.xnb", Xnb.Texture2D(1024, 1024, atlas));

            // Pictures drawn full screen into 1280x720; the title is also drawn from a 1280x720
            // source rectangle (UIPageTitlePicture), so it has that size.
            output.Write("Pictures/FlightAdventure2 Title3.xnb", Xnb.Texture2D(1280, 720, 30, 60, 110, 255));
            foreach (string name in new[] { "AircraftControls", "Instruments", "Steering", "TakeOffLanding", "Warning", "Racing",
                                            "IHLanding1", "IHLanding2", "IHLanding3", "IHLandscape1", "IHLandscape2",
                                            "IHLandscape3", "IHReplay1", "IHReplay2", "IHReplay3" })
                output.Write("Pictures/" + name + ".xnb", Xnb.Texture2D(128, 72, 40, 48, 64, 255));

            // Landscape, sampled by EnvironmentShadowShader.
            output.Write("Landscape/PoolWater.xnb", Xnb.Texture2D(64, 64, 40, 80, 140, 255));
            output.Write("Landscape/Rauschen.xnb", Xnb.Texture2D(64, 64, 128, 128, 128, 255));
            for (int i = 1; i <= 4; i++)
                output.Write("Landscape/BaseMapQ" + i + ".xnb", Xnb.Texture2D(64, 64, 80, 130, 60, 255));
            output.Write("Landscape/BaumArray_Square_Rotation_25_4.xnb", Xnb.Texture2D(64, 64, 40, 90, 40, 255));
            output.Write("Landscape/WorldCube.xnb", TextureCube(16, 135, 190, 235));

            // Buildings; the tower's alpha texture is its glass, drawn NonPremultiplied.
            output.Write("Buildings/Airport_Basics_marker5.xnb", Xnb.Texture2D(64, 64, 150, 150, 150, 255));
            output.Write("Buildings/Airport_D_Texture8.xnb", Xnb.Texture2D(64, 64, 150, 150, 150, 255));
            output.Write("Buildings/air_traffic_tower_2.xnb", Xnb.Texture2D(64, 64, 200, 190, 170, 255));
            output.Write("Buildings/air_traffic_tower_alpha.xnb", Xnb.Texture2D(64, 64, 120, 160, 180, 128));

            // Sprites: race lights (additive), smoke (NonPremultiplied), fire (additive).
            output.Write("Effects/Light4_s.xnb", RoundSprite(64, 255, 255, 255, 255));
            output.Write("Effects/Cloud4.xnb", RoundSprite(64, 220, 220, 220, 128));
            output.Write("Effects/Fire2.xnb", RoundSprite(64, 255, 140, 40, 255));

            // Aircraft liveries: player and opponent.
            output.Write("Aircraft/P51_8_small.xnb", Xnb.Texture2D(64, 64, 175, 178, 182, 255));
            output.Write("Aircraft/P51_8_small_RED.xnb", Xnb.Texture2D(64, 64, 170, 40, 40, 255));
        }

        /// <summary>A square sprite of one colour whose alpha falls off from the centre to the edge.</summary>
        static byte[] RoundSprite(int size, byte r, byte g, byte b, byte maxAlpha)
        {
            byte[] rgba = new byte[size * size * 4];
            float half = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = (x + 0.5f - half) / half, dy = (y + 0.5f - half) / half;
                    float a = Math.Max(0f, 1f - (float)Math.Sqrt(dx * dx + dy * dy));
                    int i = (y * size + x) * 4;
                    rgba[i] = r; rgba[i + 1] = g; rgba[i + 2] = b;
                    rgba[i + 3] = (byte)(a * maxAlpha);
                }
            }
            return Xnb.Texture2D(size, size, rgba);
        }

        /// <summary>A TextureCube of SurfaceFormat.Color, one level, every face one colour.</summary>
        static byte[] TextureCube(int size, byte r, byte g, byte b)
        {
            byte[] face = new byte[size * size * 4];
            for (int i = 0; i < face.Length; i += 4)
            {
                face[i] = r; face[i + 1] = g; face[i + 2] = b; face[i + 3] = 255;
            }
            return Xnb.Build("Microsoft.Xna.Framework.Content.TextureCubeReader", w =>
            {
                w.Write(Xnb.SurfaceFormatColor);
                w.Write(size);
                w.Write(1);
                for (int f = 0; f < 6; f++)
                {
                    w.Write(face.Length);
                    w.Write(face);
                }
            });
        }
    }
}
