/*
 * Parses a line-based text level file from a stream into a tile grid, textures, spawner, exit and
 * player positions, music, static physics rectangles, and monster and hazard definitions stored in
 * Common. The constructor reads one line at a time. It first offers each line to
 * tryParseLevelSection, so that only the single- or multi-player section matching
 * Common.NumPlayers is read. It then tests the keyword prefixes in order, and any other non-empty
 * line that does not start with "//" becomes a tile row. The rows are then reversed into the
 * _tiles grid. Because the constructor clears and refills Common's definitions, building a reader
 * replaces the monster and hazard settings of any earlier level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Engine;


namespace VELDARIX
{
    public class LevelReader
    {
        public float VerticalSpacing { get; private set; }
        public float TileWidth { get; private set; }
        public float TileHeight { get; private set; }
        public float LevelTime { get; private set; }
        /// <summary>
        /// Width is the length of the first tile row, even if later rows differ. Height starts at 0
        /// and is incremented once per tile row.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
        public SpriteTexture TileTex { get; private set; }
        public SpriteTexture LevelBackgroundTex { get; private set; }
        
        public string SpawnerAnim { get; private set; }
        /// <summary>
        /// Set true by an exit_portal_animated line and never cleared here, so it stays false when
        /// that line is absent.
        /// </summary>
        public bool ExitPortalAnimated;

        /// <summary>
        /// Index 0 is the left position and index 1 the right, set by the *_left_pos and
        /// *_right_pos lines. Entries that are never set stay Vector2.Zero. The values are stored
        /// as read, without the PixelsPerMeter division applied to tile sizes.
        /// </summary>
        public Vector2[] SpawnerPos = new Vector2[2];
        public Vector2[] ExitPortalPos = new Vector2[2];
        /// <summary>
        /// Indexed by player number minus one, so the lines playerpos_1 to playerpos_4 fill slots 0
        /// to 3.
        /// </summary>
        public Vector2[] PlayerStartPos = new Vector2[4];

        public string LevelName { get; private set; }

        public string Music { get; set; }

        /// <summary>
        /// Indexed [column, row], where row 0 holds the last tile row of the file.
        /// </summary>
        Tile[,] _tiles;

        // the level's physics objects
        public List<PhysicsComponent> _physicsObjects = new List<PhysicsComponent>();

        /// <summary>
        /// Does no bounds check: x must be below Width and y below Height.
        /// </summary>
        public Tile Tile(int x, int y)
        {
            return _tiles[x,y];
        }


        public LevelReader(System.IO.Stream fileStream)
        {
            // get ready for a new level
            Common.MonsterDefs.Clear();
            Common.FallingHazardDefs.Clear();
            // The value -1 remains when the file has no falling_hazard_spawn_time line. LevelTime
            // also stays -1, because no keyword in this parser sets it.
            Common.FallingHazardSpawnTime = -1.0f;


            // Only leading tabs are stripped, so keywords must begin right after any tabs.
            char[] charsToStrip = { '\t' };

            TileWidth = 0.0f;
            TileHeight = 0.0f;

            LevelTime = -1.0f;

            List<string> lines = new List<string>();

            // read in the file
            using ( StreamReader reader = new StreamReader(fileStream) )
            {
                // read the file
                string inString = reader.ReadLine();
                // Records whether Width has already been taken from a tile row.
                bool foundFirstLine = false;

                while( inString != null )
                {
                    inString = inString.TrimStart(charsToStrip);

                    // Section markers are consumed here. Handling them can read further lines from
                    // the same reader to skip the section that is not used, before this loop
                    // continues.
                    if( !tryParseLevelSection(reader, inString) )
                    {
                        if (inString.StartsWith("tile_width")) // find the width of a tile
                        {
                            // Tile sizes are given in pixels and converted by
                            // Engine.Constants.PixelsPerMeter; for example, "tile_width 64" stores
                            // 64 / PixelsPerMeter.
                            TileWidth = Utility.ConvertDouble(inString.Split(' ')[1]) / Engine.Constants.PixelsPerMeter;
                        }
                        else if (inString.StartsWith("tile_height")) // find the height of a tile
                        {
                            TileHeight = Utility.ConvertDouble(inString.Split(' ')[1]) / Engine.Constants.PixelsPerMeter;
                        }
                        else if (inString.StartsWith("tile_img")) // the image file to use for the level tiles
                        {
                            // The second space-separated token names a texture under Textures\\;
                            // for example, "tile_img bricks" loads "Textures\\bricks".
                            TileTex = new SpriteTexture(Globals.Content.Load<Texture2D>("Textures\\" + inString.Split(' ')[1]));
                        }
                        else if (inString.StartsWith("lvl_background")) // the image file to use for the level background
                        {
                            LevelBackgroundTex = new SpriteTexture(Globals.Content.Load<Texture2D>("Textures\\" + inString.Split(' ')[1]));
                        }
                        else if (inString.StartsWith("vertical_spacing")) // vertical spacing between platforms
                        {
                            VerticalSpacing = Utility.ConvertDouble(inString.Split(' ')[1]) / Engine.Constants.PixelsPerMeter;
                        }
                        else if (inString.StartsWith("spawn_time")) // frequency to spawn enemies
                        {
                            // Stored exactly as written, with no unit conversion.
                            Common.MonsterSpawnTime = Utility.ConvertDouble(inString.Split(' ')[1]);
                        }
                        else if (inString.StartsWith("falling_hazard_spawn_time")) // frequency to spawn falling hazards
                        {
                            // This prefix is tested before "falling_hazard ", and the trailing
                            // space in that later test keeps a spawn-time line from being read as
                            // a hazard definition.
                            Common.FallingHazardSpawnTime = Utility.ConvertDouble(inString.Split(' ')[1]);
                        }
                        else if (inString.StartsWith("monster ")) // enemy settings
                        {
                            // Format: monster <name> <speed> <power>. A later line with the same
                            // name overwrites the earlier entry.
                            string[] param = inString.Split(' ');
                            string name = param[1];
                            float speed = Utility.ConvertDouble(param[2]);
                            MonsterDef m = new MonsterDef();
                            m.speed = speed;
                            m.power = Convert.ToInt32(param[3]);
                            // MonsterDefs and FallingHazardDefs are cleared at the start of the
                            // constructor, so entries come only from this file.
                            Common.MonsterDefs[name] = m;
                        }
                        else if (inString.StartsWith("falling_hazard ")) // falling hazard settings
                        {
                            // Same format as monster lines, but the entry goes into
                            // FallingHazardDefs.
                            string[] param = inString.Split(' ');
                            string name = param[1];
                            float speed = Utility.ConvertDouble(param[2]);
                            MonsterDef m = new MonsterDef();
                            m.speed = speed;
                            m.power = Convert.ToInt32(param[3]);
                            Common.FallingHazardDefs[name] = m;
                        }
                        else if (inString.StartsWith("spawner_anim")) // sets the spawner animation sheet
                        {
                            SpawnerAnim = inString.Split(' ')[1];
                        }
                        else if (inString.StartsWith("spawner_left_pos")) // sets the left spawner position
                        {
                            string[] param = inString.Split(' ');
                            SpawnerPos[0] = new Vector2(Utility.ConvertDouble(param[1]), Utility.ConvertDouble(param[2]));
                        }
                        else if (inString.StartsWith("spawner_right_pos")) // sets the right spawner position
                        {
                            string[] param = inString.Split(' ');
                            SpawnerPos[1] = new Vector2(Utility.ConvertDouble(param[1]), Utility.ConvertDouble(param[2]));
                        }
                        else if (inString.StartsWith("exit_portal_left_pos")) // sets the exit portal left position
                        {
                            string[] param = inString.Split(' ');
                            ExitPortalPos[0] = new Vector2(Utility.ConvertDouble(param[1]), Utility.ConvertDouble(param[2]));
                        }
                        else if (inString.StartsWith("exit_portal_animated")) // marks the exit portal as animated
                        {
                            ExitPortalAnimated = true;
                        }
                        else if (inString.StartsWith("exit_portal_right_pos")) // sets the exit portal right position
                        {
                            string[] param = inString.Split(' ');
                            ExitPortalPos[1] = new Vector2(Utility.ConvertDouble(param[1]), Utility.ConvertDouble(param[2]));
                        }
                        else if (inString.StartsWith("playerpos_")) // sets the position for a player
                        {
                            string[] param = inString.Split(' ');
                            // The slot number comes after the underscore in the keyword, so
                            // "playerpos_3 x y" writes index 2. Numbers outside 1 to 4 throw,
                            // because the index falls outside the array.
                            int player_slot = Convert.ToInt32(param[0].Split('_')[1])-1;
                            PlayerStartPos[player_slot] = new Vector2(Utility.ConvertDouble(param[1]), Utility.ConvertDouble(param[2]));
                        }
                        else if (inString.StartsWith("song")) // sets the song to play in this level
                        {
                            // The song name is prefixed with the Sounds\\ folder.
                            Music = "Sounds\\" + inString.Split(' ')[1];
                        }
                        else if (inString.StartsWith("physics_object")) // adds a new static physics entity
                        {
                            // Format: physics_object <width> <height> <x> <y> <collides-with
                            // mask>. The values are used as read, with Constants.GroundFriction,
                            // and the component is kept in _physicsObjects.
                            string[] param = inString.Split(' ');
                            PhysicsComponent comp = Globals.Physics.createRectangleComponent(Utility.ConvertDouble(param[1]), Utility.ConvertDouble(param[2]),
                                new Vector2(Utility.ConvertDouble(param[3]), Utility.ConvertDouble(param[4])), Constants.GroundFriction, false);
                            comp.SetCollidesWith(Convert.ToInt32(param[5]));
                            _physicsObjects.Add(comp);
                        }
                        else if (inString.StartsWith("level_name")) // the name of the level
                        {
                            LevelName = inString.Split(' ')[1];
                        }
                        else if (!inString.StartsWith("//") && inString.Any()) // its a line of the level
                        {
                            // Keyword prefixes are tested before this branch, so a tile row that
                            // began with a keyword would be parsed as that keyword instead.
                            lines.Add(inString);
                            if (!foundFirstLine)
                            {
                                Width = inString.Length;
                                foundFirstLine = true;
                            }
                            ++Height;
                        }
                    }
                    inString = reader.ReadLine();
                }
            }

            // initialize the tiles array
            lines.Reverse();
            // Because lines was reversed just above, the file's last row becomes y = 0 and row
            // indices count upward from the bottom.
            _tiles = new Tile[Width, Height];

            // add tiles from the file
            for( int i=0; i<lines.Count; ++i )
            {
                // Only '0' marks a platform, and every other character leaves its tile at the
                // default. Rows shorter than Width leave their remaining columns at the default
                // too.
                for( int j=0; j<lines[i].Length; ++j )
                {
                    char c = lines[i][j];
                    switch( c )
                    {
                        case '0':
                            _tiles[j, i].bPlatform = true;
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Returns true when the line is a section marker, so the caller skips its keyword checks.
        /// On begin_level_sections, it discards lines up to and including the header of the section
        /// chosen by Common.NumPlayers, so that section's lines then go through the normal parser.
        /// For example, with one player, single then multi sections, and the single header found,
        /// the single lines are parsed. Reaching begin_multi_player_section then discards
        /// everything through end_level_sections.
        /// </summary>
        private bool tryParseLevelSection(System.IO.StreamReader reader, string line)
        {
            char[] charsToStrip = { '\t' };

            if (line.StartsWith("begin_level_sections"))
            {
                // Key false selects the single-player header and key true the multi-player one.
                // With NumPlayers 2, the lookup key NumPlayers > 1 is true.
                Dictionary<bool,string> section_to_read = new Dictionary<bool,string>();
                section_to_read.Add(false, "begin_single_player_section");
                section_to_read.Add(true, "begin_multi_player_section");
                line = reader.ReadLine();
                while (line != null)
                {
                    line = line.TrimStart(charsToStrip);
                    if (line.StartsWith(section_to_read[Common.NumPlayers > 1]))
                    {
                        break;
                    }
                    line = reader.ReadLine();
                }
                return true;
            }
            else if (line.StartsWith("end_level_sections"))
            {
                // Reached when the chosen section is followed directly by end_level_sections; the
                // marker is simply consumed.
                return true;
            }
            else if (line.StartsWith("begin_single_player_section") || line.StartsWith("begin_multi_player_section"))
            {
                // The chosen header was already consumed during the skip above, so a header that
                // reaches this branch starts the other section. Everything through
                // end_level_sections is therefore discarded.
                line = reader.ReadLine();
                while (line != null)
                {
                    line = line.TrimStart(charsToStrip);
                    if (line.StartsWith("end_level_sections"))
                    {
                        break;
                    }
                    line = reader.ReadLine();
                }
                return true;
            }

            // The line is not a section marker, so the caller applies its keyword checks to it.
            return false;
        }
    }
}
