/*
 * Runs the mini golf game as a four-state machine: main menu, play, loading the next stage, and
 * final score. Each Update reads input for the current state, updates the objects, then calls
 * NextGameState, which switches state based on the last menu or hole command and on the shot
 * count. LoadContent rebuilds the stage whose name comes from ScoresManager's stage number. Stage
 * changes, resets and reactivation therefore all work by changing that shared score state first
 * and then reloading. On phone deactivation the game saves the ball, the state and the scores, and
 * on activation it restores them before reloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Shell;

using GameFramework;
using GameFramework.Map;
using GameFramework.Menu;
using wp7MiniGolf.Map;
using wp7MiniGolf.Scores;

namespace wp7MiniGolf
{
    public class MiniGolfGame : GameHost
    {
        //Graphics
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        //Sprites
        GameFramework.Map.TileMap _map;
        Ball _ball;
        Speaker _speaker;
        SpriteObject _logo;
        /// <summary>
        /// Records where the current touch began. When both coordinates are above zero, a shot is
        /// pending and fires once the finger lifts; the point is zeroed after the shot fires.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 _startTapPoint = new Vector2(0, 0);
        /// <summary>
        /// Holds the last touch position, which is the aim point for both the arrow and the shot.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 _endTapPoint = new Vector2(0, 0);

        //Menus
        StringMenu _mainMenu;
        PartialScore _partialScore;
        FinalScore _finalScore;

        //Game
        GameState _gameState;
        /// <summary>
        /// A stage ends once Shots reaches this value, even if the ball is not holed. NextGameState
        /// then adds two, so 7 becomes 9.
        /// </summary>
        const int MAX_SHOTS_IN_STAGE = 7;
        /// <summary>
        /// Stages are numbered from 1 up to this value. Finishing the stage with this number leads
        /// to the final score instead of another load.
        /// </summary>
        const int NUM_OF_STAGES = 12;
        /// <summary>
        /// These strings are matched as substrings of the lowercased _lastCmd. For example, the
        /// menu item "&lt;&lt; Game Start &gt;&gt;" lowercases to text that contains NewGame.
        /// </summary>
        struct GameCommands
        {
            internal static string NewGame = "game start";
            internal static string NextStage = "next stage";
        }
        /// <summary>
        /// Holds the latest command from the menu click or from the hole event until NextGameState
        /// acts on it. It is cleared on reset and on every stage load.
        /// </summary>
        string _lastCmd;
        /// <summary>
        /// The constructor adds a player with this id, and the same value is used as the list index
        /// for every score lookup.
        /// </summary>
        int currentPlayer = 0;

        /// <summary>
        /// Sets where LoadContent places the new ball. It comes from the map's start cell on a
        /// normal load, or from saved state after reactivation.
        /// </summary>
        Vector2 _iniBallPos;
        Vector2 _iniBallVel;

        /// <summary>
        /// GameActivated sets this so the next LoadContent keeps the restored ball position and
        /// velocity instead of the map start. LoadContent clears it again afterwards.
        /// </summary>
        bool _ReActivated;

        //Arrow
        Arrow _arrow;
        
        public MiniGolfGame() : base()
        {
            // Of these lifetime handlers, only the deactivation and activation handlers do work:
            // they save and restore the play state.
            PhoneApplicationService.Current.Launching += new EventHandler<LaunchingEventArgs>(GameLaunching);
            PhoneApplicationService.Current.Closing += new EventHandler<ClosingEventArgs>(GameClosing);
            PhoneApplicationService.Current.Deactivated += new EventHandler<DeactivatedEventArgs>(GameDeactivated);
            PhoneApplicationService.Current.Activated += new EventHandler<ActivatedEventArgs>(GameActivated);

            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredBackBufferWidth = 480;
            graphics.PreferredBackBufferHeight = 800;
            graphics.IsFullScreen = true;

            _gameState = GameState.ShMainMenu;
            _lastCmd = "";
            _ReActivated = false;


            //add a player
            ScoresManager.Instance.AddPlayer(currentPlayer);


            // 333333 ticks of 100 nanoseconds come to about 33.3 ms per frame.
            TargetElapsedTime = TimeSpan.FromTicks(333333); //30FPS
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // LoadContent runs again on each stage load, reset and reactivation. Clearing the
            // components first keeps a single menu instance registered.
            Components.Clear();

            //Load Fonts
            Fonts["HubFont"] = Content.Load<SpriteFont>("HubFont");
            Fonts["MenuFont"] = Content.Load<SpriteFont>("MenuFont");


            //Main Menu
            _mainMenu = new StringMenu(this, 1, Color.Yellow, Color.Red, new Vector2(60, 280), Fonts["MenuFont"], 100);
            _mainMenu.Clic += (mainMenu_Clic);
            _mainMenu.AddElement(0, "<< Game Start >>");
            Components.Add(_mainMenu);
            _mainMenu.Visible = false;


            //Load the map of the current stage
            string tilesMapFileName = "stage" + ScoresManager.Instance.NumStage;
            // The asset name is "stage" plus the stage number, so stage 3 loads "stage3". The
            // parsed dictionary is then indexed by that same name, and a missing key throws.
            Dictionary<string, GameFramework.Map.TileMap> maps = TileMapParser.Parse(Content.Load<string>(tilesMapFileName), 7);
            _map = maps[tilesMapFileName];
            _map.Game = this;

            // A fresh load puts the ball at rest on the map's IniPos cell. After reactivation, the
            // values restored by GameActivated are kept for this one load only.
            if (_ReActivated == false)
            {
                _iniBallPos = _map.ColRowIntoPixels(_map.Search((short)MapObjects.IniPos));
                _iniBallVel = new Vector2(0, 0);
            }
            else
            {
                _ReActivated = false;
                
            }

            //Load Sprites
            if (Textures.ContainsKey("ball") == false) 
            {
                // Textures survive reloads, so they are loaded only when the ball texture is not
                // yet registered.
                Textures.Add("speakerOn", Content.Load<Texture2D>("speakerOn"));
                Textures.Add("speakerOff", Content.Load<Texture2D>("speakerOff"));
                Textures.Add("ball", Content.Load<Texture2D>("ball"));
                Textures.Add("logo", Content.Load<Texture2D>("logo"));
                // A 1x1 texture is created here and registered as the arrow's texture.
                var whiteRectangle = new Texture2D(GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
                whiteRectangle.SetData(new[] { 0xFFFFFF }, 0, whiteRectangle.Width * whiteRectangle.Height);
                Textures.Add("arrow", whiteRectangle);
            }


            // On a reload, the previous ball, speaker and partial score are removed before new
            // ones are added, so GameObjects never holds duplicates of them.
            if (_ball != null) //If we were replaced
            {
                GameObjects.Remove(_ball);
                GameObjects.Remove(_speaker);
                GameObjects.Remove(_partialScore);
            }
            _ball = new Ball(this, Textures["ball"]);
            _ball.Position =  _iniBallPos;
            // Each new ball gets a GolfMap built over this stage's tile map.
            _ball.GolfTileMap = new GolfMap(_map);
            _ball.RadiusBall = 12;

            _ball.Velocity = _iniBallVel;

            // Holing the ball calls ball_BallInHole, which queues the next-stage command.
            _ball.BallInHole += ball_BallInHole;
            GameObjects.Add(_ball);

            _speaker = Speaker.GetInstance(this);
            GameObjects.Add(_speaker);
            _logo = new SpriteObject(this, new Vector2(), Textures["logo"]);

            _arrow = new Arrow(this, Textures["arrow"]);

            _partialScore = new PartialScore(this.Fonts["HubFont"], Content.Load<Texture2D>("numShot"));
            GameObjects.Add(_partialScore);

            //Load Sound Effects
            SoundEffects["firstHit"] = Content.Load<SoundEffect>("firstHit");
            SoundEffects["clapHands"] = Content.Load<SoundEffect>("clapHands");
            SoundEffects["bounce"] = Content.Load<SoundEffect>("bounce");
            SoundEffects["buu"] = Content.Load<SoundEffect>("buu");

            //Register Textures
            if (Textures.ContainsKey("tiles") == false)
            {
                Textures.Add("tiles", Content.Load<Texture2D>("tiles"));
            }
            _map.SpriteTexture = Textures["tiles"];

            //End Score Menu
            _finalScore = new FinalScore(Fonts["MenuFont"]);
            // The final score starts from the player's stored total, so the sum carries on across
            // stages.
            _finalScore.TotalShots = ScoresManager.Instance[currentPlayer].TotalShots;
            _finalScore.Clic += new ClicDelegate(_finalScore_Clic);
        }


        void _finalScore_Clic(object sender, string cmdArg)
        {
            ResetTheGame();            
        }

        /// <summary>
        /// Returns to stage 1 with the player's scores reset and shows the main menu. NumStage must
        /// be set before LoadContent, because the map name is built from it.
        /// </summary>
        private void ResetTheGame()
        {
            _lastCmd = "";
            ScoresManager.Instance.NumStage = 1;
            ScoresManager.Instance[currentPlayer].Reset();
            LoadContent();
            _gameState = GameState.ShMainMenu;
        }


        void mainMenu_Clic(object sender, string cmdArg)
        {
            // This only stores the command; NextGameState acts on it the next time it runs.
            _lastCmd = cmdArg;
        }

        /// <summary>
        /// Queues the next-stage command and removes one shot, which NextGameState adds back when
        /// it ends the stage, so a holed ball keeps its count. For example, a ball holed on the 3rd
        /// shot goes 3, then 2, then 3. When the reduced count is 2 or less, the applause sound
        /// plays.
        /// </summary>
        void ball_BallInHole()
        {
            _lastCmd = GameCommands.NextStage;

            ScoresManager.Instance[currentPlayer].Shots -= 1;
            if (ScoresManager.Instance[currentPlayer].Shots <=2)
            {
                _speaker.Play("clapHands");
            }
        }


        protected override void UnloadContent()
        {
        }


        protected override void Update(GameTime gameTime)
        {
            //------------------------------------------------------
            // Controls
            //------------------------------------------------------

            if (_gameState == GameState.ShMainMenu)
            {
                //Support Back Button
                GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
                // Pressing Back on the menu exits the app.
                if (gamePadState.Buttons.Back == ButtonState.Pressed)
                {
                    this.Exit();
                }
            }
            else if (_gameState == GameState.ShGame)
            {
                //Support Back Button
                GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
                // Pressing Back during play abandons the game and returns to the main menu.
                if (gamePadState.Buttons.Back == ButtonState.Pressed)
                {
                    ResetTheGame();
                }

                TouchCollection touchCollection = Microsoft.Xna.Framework.Input.Touch.TouchPanel.GetState();
                // Aiming and shooting are accepted only while the ball is stopped.
                if ((touchCollection.Count >= 1) && _ball.IsBallStoped())
                {
                    //Tap gesture : used to mofidy the direction of the strenght (without stroke)
                    var touch = touchCollection[0];
                    TouchLocation prevLocation;
                    // A touch with no previous location is a new press, so its position becomes
                    // the start point.
                    bool hasPrevious = touch.TryGetPreviousLocation(out prevLocation);

                    if (hasPrevious == false)
                    {
                        _startTapPoint = touchCollection[0].Position;
                    }

                    _endTapPoint = touchCollection[0].Position;
                    // While the finger moves, the arrow points from the ball toward the finger,
                    // with its length equal to the pixel distance. For example, a finger 30 px
                    // right of the ball and 40 px below it gives length 50. Any other touch state
                    // hides the arrow.
                    if (touchCollection[0].State == TouchLocationState.Moved)
                    {
                        float dx = _endTapPoint.X - _ball.PositionX;
                        float dy = _endTapPoint.Y - _ball.PositionY;

                        _arrow.EndPosition = _endTapPoint;
                        _arrow.Angle = (float)Math.Atan2(dy, dx);
                        _arrow.Length = (int)Math.Sqrt(dx * dx + dy * dy);
                    }
                    else
                        _arrow.Length = 0;

                }
                    //End Of Input
                else if ((_startTapPoint.X > 0) && (_startTapPoint.Y > 0) && _ball.IsBallStoped())
                {
                    // Fires one shot after the finger lifts; zeroing the start point stops the
                    // shot from firing again next frame. A press that starts at X or Y of zero
                    // never fires.
                    _startTapPoint.X = 0; _startTapPoint.Y = 0;

                    // The shot aims from the ball to the last touch point, not from where the
                    // touch started.
                    float dx = _endTapPoint.X - _ball.PositionX;
                    float dy = _endTapPoint.Y - _ball.PositionY;

                    //Apply Velocity Modifier by Line Lenght
                    double norm = Math.Sqrt(dx * dx + dy * dy);
                    // Strength is the distance in tiles, capped at 15. For example, 160 px with 32
                    // px tiles gives 5.
                    norm /= _map.TileWidth;
                    //limit velocity
                    norm = Math.Min(norm, 15);

                    //Normalize
                    Vector2 dir = new Vector2(dx, dy);
                    // Normalizing only when the length is above zero avoids a zero vector; the
                    // resulting vector has length norm.
                    if (norm > 0) dir.Normalize();
                    dir *= (float)norm;
                    // This acceleration lasts for one frame only, because it is cleared right
                    // after UpdateAll.
                    _ball.Acceleration = dir;

                    _arrow.Length = 0;

                    // Each shot adds one to this stage's shot count.
                    ScoresManager.Instance[currentPlayer].Shots += 1;

                    _speaker.Play("firstHit");
                }

                


                //Update Scores in graphics components
                _partialScore.HoleNumber = ScoresManager.Instance.NumStage;
                // Copies the shared scores into the display objects every frame of play.
                _partialScore.TotalShots = ScoresManager.Instance[currentPlayer].Shots;
                _finalScore.TotalShots = ScoresManager.Instance[currentPlayer].TotalShots;

                // The arrow is anchored at the ball before drawing.
                _arrow.Position = _ball.Position;
                UpdateAll(gameTime);
                _ball.Acceleration = new Vector2(0, 0); //Clear Continuous Acceleration            
            }
            else if (_gameState == GameState.ShTotalScore)
            {
                // Only the final score object updates in this state, so a touch here triggers the
                // reset.
                _finalScore.Update(gameTime);
            }

            base.Update(gameTime);


            //Update Game State
            NextGameState();
        }


        protected override void Draw(GameTime gameTime)
        {

            // The bit test is nonzero for ShGame (1) and ShLoadNextStage (3), so the stage is
            // still drawn in the frame after a stage ends, while the state is waiting to load.
            if ((_gameState & GameState.ShGame) != 0)
            {
                GraphicsDevice.Clear(Color.Green);

                spriteBatch.Begin();

                _map.Draw(gameTime, spriteBatch);
                if (_arrow.Length > 0)
                {
                    _arrow.Draw(gameTime, spriteBatch);
                }

                DrawSprites(gameTime, spriteBatch);

                spriteBatch.End();
            }
            else if (_gameState == GameState.ShTotalScore)
            {
                spriteBatch.Begin();

                // The tint applies to the current map object; the reset reload replaces that
                // object with a fresh map.
                _map.SpriteColor = Color.BlueViolet;
                _map.Draw(gameTime, spriteBatch);
                _finalScore.Draw(gameTime, spriteBatch);
                
                spriteBatch.End();
            }
            else if (_gameState == GameState.ShMainMenu)
            {
                spriteBatch.Begin();
                _logo.Draw(gameTime, spriteBatch);
                spriteBatch.End();
            }

            base.Draw(gameTime);
        }

        
        /// <summary>
        /// Advances the state machine once per Update, after all objects have updated.
        /// </summary>
        private void NextGameState()
        {
            switch (_gameState)
            {
                case GameState.ShMainMenu:
                    // Starts play once the menu has reported a command containing "game start";
                    // otherwise the menu stays shown.
                    if (_lastCmd.ToLower().Contains(GameCommands.NewGame))
                    {
                        _gameState = GameState.ShGame;
                        _mainMenu.Visible = false;
                    }
                    else
                    {
                        _mainMenu.Visible = true;
                    }
                    break;
                case GameState.ShGame:
                    {
                        _mainMenu.Visible = false;
                        // A stage ends only once the ball has stopped, and then either because the
                        // hole was reached or because the shot limit was hit.
                        if (_ball.IsBallStoped() && (_lastCmd.ToLower().Contains(GameCommands.NextStage) || ScoresManager.Instance[currentPlayer].Shots >= MAX_SHOTS_IN_STAGE))
                        {

                            // At the limit, two shots are added as a penalty, so 7 becomes 9.
                            // Otherwise one shot is added, giving back the shot that
                            // ball_BallInHole removed.
                            if (ScoresManager.Instance[currentPlayer].Shots >= MAX_SHOTS_IN_STAGE)
                            {
                                ScoresManager.Instance[currentPlayer].Shots += 2; // shots are limited to 9 + a TotalShots will be count by player                       
                                Speaker.GetInstance().Play("buu");
                            }
                            else
                                ScoresManager.Instance[currentPlayer].Shots += 1;

                            _partialScore.TotalShots = ScoresManager.Instance[currentPlayer].Shots;
                            // Adds this stage's count to the running total and stores the result
                            // back in the player's scores.
                            _finalScore.TotalShots += _partialScore.TotalShots;
                            ScoresManager.Instance[currentPlayer].TotalShots = _finalScore.TotalShots;
                            
                            // Stages below the last one go through ShLoadNextStage; finishing
                            // stage 12 shows the final score instead.
                            if (ScoresManager.Instance.NumStage < NUM_OF_STAGES)
                            {
                                _gameState = GameState.ShLoadNextStage;
                            }
                            else
                            {
                                _gameState = GameState.ShTotalScore;
                            }
                        }
                        break;
                    }
                case GameState.ShLoadNextStage:
                    {
                        //Prepare Next Load
                        ScoresManager.Instance[currentPlayer].Shots = 0;
                        ScoresManager.Instance[currentPlayer].TotalShots += ScoresManager.Instance[currentPlayer].Shots;
                        // The stage number goes up before LoadContent, which builds the next map
                        // name from it.
                        ScoresManager.Instance.NumStage += 1;

                        _lastCmd = "";
                        LoadContent();
                        // This runs on the new ball that LoadContent just created.
                        _ball.ResetHistoy();

                        _gameState = GameState.ShGame;
                        // Play resumes on the new stage within the same Update.
                        _mainMenu.Visible = false;
                    }
                    break;

                case GameState.ShTotalScore:
                    {
                        //Do nothing
                        break;
                    }
                default:
                    {
                        break;
                    }                    
            }
        }

        /// <summary>
        /// Saves everything needed to resume into the phone's state dictionary: ball position and
        /// velocity, game state, stage number and both shot counts.
        /// </summary>
        private void GameDeactivated(object sender, DeactivatedEventArgs e)
        {
            PhoneApplicationService.Current.State["ballPos"] = _ball.Position;
            PhoneApplicationService.Current.State["ballVel"] = _ball.Velocity;
            PhoneApplicationService.Current.State["gameState"] = _gameState;
            PhoneApplicationService.Current.State["scoresNumStage"] = ScoresManager.Instance.NumStage;
            PhoneApplicationService.Current.State["scoresShots"] = ScoresManager.Instance[currentPlayer].Shots;
            PhoneApplicationService.Current.State["scoresTotalShots"] = ScoresManager.Instance[currentPlayer].TotalShots;
        }
        private void GameActivated(object sender, ActivatedEventArgs e)
        {
            // Reads back the values GameDeactivated saved, casting each to the type stored; the
            // keys must match the ones written there.
            _iniBallPos = (Vector2)PhoneApplicationService.Current.State["ballPos"];
            _iniBallVel = (Vector2)PhoneApplicationService.Current.State["ballVel"];
            _gameState = (GameState)PhoneApplicationService.Current.State["gameState"];
            ScoresManager.Instance.NumStage = (int)PhoneApplicationService.Current.State["scoresNumStage"];
            ScoresManager.Instance[currentPlayer].Shots = (int)PhoneApplicationService.Current.State["scoresShots"];
            ScoresManager.Instance[currentPlayer].TotalShots = (int)PhoneApplicationService.Current.State["scoresTotalShots"];

            // Set before LoadContent so the reload places the ball at the restored position rather
            // than the map's start.
            _ReActivated = true;

            LoadContent();

        }
        private void GameLaunching(object sender, LaunchingEventArgs e)
        { }
        private void GameClosing(object sender, ClosingEventArgs e)
        { }

        /// <summary>
        /// These values also act as bits in Draw, where ShGame and ShLoadNextStage share bit 1.
        /// </summary>
        enum GameState:short
        {
            ShMainMenu = 0,
            ShGame = 1,
            ShTotalScore = 2,
            ShLoadNextStage = 3
        }

        /// <summary>
        /// This is the object code that marks the ball's start cell on a stage map.
        /// </summary>
        enum MapObjects:short
        {
            IniPos = 256
        }
    }
}
