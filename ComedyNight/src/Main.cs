/*
 * Runs the game as a chain of screens driven by events: the start menu leads to the main menu, the
 * show menu starts a LIVE search, and a created or joined session fades into gameplay. Static
 * fields let the screens and helpers reach the camera, session, fade and gameState through Main.
 * Each Update reads input, advances the shared systems, then only the screen that gameState names,
 * while gameplay updates and draws in every state so the club scene stays behind the menus.
 * Fade_HasFaded is where a finished fade turns into the next screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using FENVOLOR.Globals;
using FENVOLOR.Helpers;
using FENVOLOR.MessageBoxes;
using Comedy_Night.Avatars;
using Comedy_Night.Components;
using Comedy_Night.Live;

namespace Comedy_Night
{
    /// <summary>
    /// The game: loads every screen, runs the one that gameState names over the club scene, and
    /// joins the screens' and LIVE's events.
    /// </summary>
    public class Main : Game
    {
        /// <summary>
        /// Update and Draw each switch on this; gameplay has no case in Update because
        /// gameplay.Update runs every frame whatever the state.
        /// </summary>
        public enum GameState
        {
            title,
            menu,
            games,
            gameplay
        }

        /// <summary>
        /// Static, so any class can reach them through Main without holding a reference to it.
        /// </summary>
        public static GraphicsDeviceManager Graphics;
        public static Camera Camera;
        public static MessageBoxManager MessageBoxManager;
        public static LIVE Live;
        internal static BasicAvatar myAvatar;
        public static ScoreMessageDisplayComponent LiveDisplayMessage;
        public static AudioCategory musicCategory;
        public static GameState gameState;
        public static Effects.Fade Fade;

        SpriteBatch spriteBatch;
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;

        StartMenu startMenu = new StartMenu();
        MenuManager menuManager = new MenuManager();
        Menu mainMenu = new Menu();
        Menu showMenu = new Menu();
        AvailableSessionMenu availableSessionMenu = new AvailableSessionMenu();
        GamesMenu gamesMenu = new GamesMenu();
        Gameplay gameplay = new Gameplay();

        /// <summary>
        /// The show menu's entries after Back, in the order LiveGameType's session property values
        /// run (1 to 4), so a search and a session this console creates agree.
        /// </summary>
        static readonly LiveGameType[] showTypes = { LiveGameType.AnythingGoes, LiveGameType.Improv, LiveGameType.JokeSongs, LiveGameType.Adult };

        /// <summary>
        /// Only the preferred back buffer size is asked for here; Initialize reads the real
        /// viewport once the device exists.
        /// </summary>
        public Main()
        {
            Graphics = new GraphicsDeviceManager(this);
            Graphics.PreferredBackBufferWidth = 1280;
            Graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";

            Camera = new Camera();
            Camera.isStatic = true;
            MessageBoxManager = new MessageBoxManager();
            Live = new LIVE(NetworkSessionType.PlayerMatch);
            myAvatar = new BasicAvatar();
            Fade = new Effects.Fade();
            gameState = GameState.title;
            // Null means no player controls the game yet: SignedInGamer_SignedOut compares against
            // it, and NetworkSession_InviteAccepted ignores invites while it stays null.
            GameHelper.ControllingPlayer = null;

            // Being in Components lets base.Update reach it; its drawing is done by hand through
            // CustomDraw inside Main's sprite batch.
            LiveDisplayMessage = new ScoreMessageDisplayComponent(this);
            Components.Add(LiveDisplayMessage);
        }

        protected override void Initialize()
        {
            // The device exists by now, so the actual viewport replaces the 1280x720 default in
            // Globals.
            Globals.ScreenSize = GraphicsDevice.Viewport.Bounds;

            // The club is seen from where the camera tour starts until gameplay starts the tour.
            Camera.SetLens(MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, 0.01f, 100f);
            Camera.Animation.Clear();
            Camera.Place(new Vector3(-0.268701f, 0.895653f, 5.148787f), new Vector3(0.001702939f, 0.1121925f, 0.9936851f), new Vector3(0f, -1f, 0f));

            // The audio engine has to exist before the banks that take it, and the sound bank's
            // cues play from the wave bank's data.
            audioEngine = new AudioEngine("Content/Audio/ComedyNight.xgs");
            waveBank = new WaveBank(audioEngine, "Content/Audio/Music.xwb");
            soundBank = new SoundBank(audioEngine, "Content/Audio/Music.xsb");
            musicCategory = audioEngine.GetCategory("Music");

            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);

            // base.Initialize comes last because it calls LoadContent, which plays a cue from the
            // sound bank created above.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            MessageBoxManager.LoadContent(this);
            Fade.LoadContent(this);
            Fade.HasFaded += new Effects.Fade.FiredEvent(Fade_HasFaded);

            startMenu.LoadContent(this);
            startMenu.Start += new StartMenu.FiredEvent(startMenu_Start);

            mainMenu.Buttons.Add(new Button("Perform", 0));
            mainMenu.Buttons.Add(new Button("Watch", 1));
            mainMenu.Buttons.Add(new Button("More Games", 2));
            mainMenu.Click += new Menu.FiredEvent(mainMenu_Click);

            // Back sits at 0, so showMenu_Click treats 0 as return and maps 1 to 4 onto
            // showTypes[selectedIndex - 1].
            showMenu.Buttons.Add(new Button("Back", 0));
            showMenu.Buttons.Add(new Button("Anything Goes", 1));
            showMenu.Buttons.Add(new Button("Improv", 2));
            showMenu.Buttons.Add(new Button("Joke Songs", 3));
            showMenu.Buttons.Add(new Button("Adult", 4));
            showMenu.Click += new Menu.FiredEvent(showMenu_Click);

            // The menus get LoadContent only after both are added, each given the manager that
            // holds them.
            menuManager.LoadContent(this);
            menuManager.Menus.Add(mainMenu);
            menuManager.Menus.Add(showMenu);
            foreach (Menu menu in menuManager.Menus)
                menu.LoadContent(this, menuManager);

            availableSessionMenu.LoadContent(this);
            gamesMenu.LoadContent(this);
            gameplay.LoadContent(Content);

            // Creating and joining both end in Live_SessionStarted, which only needs to know
            // whether a session is ready.
            Live.SearchResults += new LIVE.FiredNetworkSearchResults(Live_SearchResults);
            Live.SearchFailed += new LIVE.FiredNetworkSearchFail(Live_SearchFailed);
            Live.SessionFull += new LIVE.FiredSessionFull(Live_SessionFull);
            Live.CreateSessionEvent += new LIVE.FiredSessionCreatedEvent(Live_SessionStarted);
            Live.JoinSessionEvent += new LIVE.FiredJoiningSessionEvent(Live_SessionStarted);

            soundBank.PlayCue("Music");
        }

        /// <summary>
        /// Makes the given menu the only visible and enabled one and moves its highlight to the
        /// first entry; null hides and disables all of them. For example, ShowMenu(showMenu) hides
        /// mainMenu and highlights Back.
        /// </summary>
        void ShowMenu(Menu menu)
        {
            foreach (Menu other in menuManager.Menus)
            {
                other.isVisible = other == menu;
                other.isEnabled = other == menu;
            }
            if (menu != null)
                menu.SelectedIndex = 0;
        }

        void startMenu_Start(object sender, PlayerIndex playerIndex)
        {
            ShowMenu(mainMenu);
        }

        void mainMenu_Click(object sender, int selectedIndex, PlayerIndex playerIndex)
        {
            switch (selectedIndex)
            {
                case 0:
                    // isPerformer is read again in Fade_HasFaded to set up the trial stage.
                    Live.isPerformer = true;
                    ShowMenu(showMenu);
                    break;
                case 1:
                    Live.isPerformer = false;
                    ShowMenu(showMenu);
                    break;
                case 2:
                    // The main menu is hidden directly because games is not one of menuManager's
                    // menus.
                    mainMenu.isVisible = false;
                    mainMenu.isEnabled = false;
                    // games is entered at once; Update returns to menu when the fade has cleared.
                    gameState = GameState.games;
                    Fade.FadeTo(0.8f, 0.5f);
                    break;
            }
        }

        void showMenu_Click(object sender, int selectedIndex, PlayerIndex playerIndex)
        {
            if (selectedIndex == 0)
            {
                ShowMenu(mainMenu);
                return;
            }

            // The show menu stays visible but takes no further selection while the search runs;
            // results, failure or a started session decide what shows next.
            showMenu.isEnabled = false;
            // For example, Improv is selectedIndex 2, so showTypes[1] is Improv and the search is
            // given 2.
            Live.LiveGameType = showTypes[selectedIndex - 1];
            Live.SearchForSession(selectedIndex);
        }

        void Live_SearchResults(object sender)
        {
            // With no sessions found nothing changes, and the show menu stays disabled.
            if (Live.AvailableSessions.Count > 0)
            {
                // Only the first session's host is named: three sessions give "3 sessions found,
                // hosted by " plus that gamertag.
                availableSessionMenu.Message = Live.AvailableSessions.Count + " sessions found, hosted by " + Live.AvailableSessions[0].HostGamertag;
                availableSessionMenu.isEnabled = true;
            }
        }

        void Live_SearchFailed(object sender, string message)
        {
            MessageBoxManager.AddMessageBox(new MessageBox("Search Failed", message));
            // ShowMenu also re-enables the main menu and resets its highlight.
            ShowMenu(mainMenu);
        }

        void Live_SessionFull(object sender)
        {
            Fade.FadeTo(GameState.menu, 1f);
        }

        void Live_SessionStarted(object sender, bool Success, string message)
        {
            if (Success)
            {
                // The gameplay screen is set up only once the fade reports it has finished, in
                // Fade_HasFaded.
                Fade.FadeTo(GameState.gameplay, 1.5f);
            }
            else
            {
                MessageBoxManager.AddMessageBox(new MessageBox("LIVE", message));
                ShowMenu(mainMenu);
            }
        }

        /// <summary>
        /// The parameter hides the static gameState field, so the switch acts on the state this
        /// fade was started with.
        /// </summary>
        void Fade_HasFaded(GameState gameState)
        {
            switch (gameState)
            {
                case GameState.menu:
                    ShowMenu(mainMenu);
                    break;
                case GameState.gameplay:
                    // During gameplay no menu is shown or takes input.
                    ShowMenu(null);
                    availableSessionMenu.isEnabled = false;
                    gameplay.Reset();

                    // The trial's stage: a watcher sees the sample act, a performer's pad drives
                    // the left performer's face.
                    if (Guide.IsTrialMode)
                    {
                        Live.leftAvatar.isHumanControlled = Live.isPerformer;
                        if (!Live.isPerformer)
                        {
                            Live.leftAvatar.LoadRandomAvatar();
                            Live.leftAvatar.isVisible = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Sign-outs on other pads are ignored; a null ControllingPlayer never equals the gamer's
        /// index, so nothing happens before a player is chosen.
        /// </summary>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            if (GameHelper.ControllingPlayer != e.Gamer.PlayerIndex)
                return;

            // Gameplay is told first, then the menus are hidden and control is cleared, leaving
            // the title screen to run next frame.
            gameplay.PlayerSignsOut();
            ShowMenu(null);
            availableSessionMenu.isEnabled = false;
            GameHelper.ControllingPlayer = null;
            gameState = GameState.title;
        }

        void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            // An invite is taken only once a player has passed the title checks.
            if (GameHelper.ControllingPlayer.HasValue)
                Live.AcceptInvite(e);
        }

        /// <summary>
        /// Input is read first so every screen this frame sees the same fresh press states, and the
        /// shared systems advance before the screen that gameState names.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            InputState.Update();
            Live.Update(this, gameTime);
            MessageBoxManager.Update(gameTime);
            Fade.Update(gameTime);
            Camera.Update(gameTime);
            audioEngine.Update();

            switch (gameState)
            {
                case GameState.title:
                    startMenu.Update(gameTime);
                    break;
                case GameState.menu:
                    menuManager.Update(gameTime);
                    availableSessionMenu.Update(gameTime);
                    break;
                case GameState.games:
                    // B clears the fade; the menu returns once the screen is clear again.
                    if (!Fade.FadeToBlack && Fade.hasFadedIn)
                    {
                        // Leaving games goes straight to menu with the main menu shown and its
                        // highlight reset.
                        gameState = GameState.menu;
                        ShowMenu(mainMenu);
                    }
                    else
                    {
                        gamesMenu.Update(gameTime);
                    }
                    break;
            }

            // Runs in every state, so the club scene behind the menus keeps moving.
            gameplay.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// The 3D scene draws first, outside the sprite batch; every 2D layer then shares one Begin
        /// and End, with later calls on top.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            gameplay.Draw(gameTime, spriteBatch);

            spriteBatch.Begin();
            switch (gameState)
            {
                case GameState.title:
                    startMenu.Draw(gameTime, spriteBatch);
                    break;
                case GameState.menu:
                    menuManager.Draw(gameTime, spriteBatch);
                    // The session list appears only once a search has produced a message.
                    if (availableSessionMenu.Message != null)
                        availableSessionMenu.Draw(gameTime, spriteBatch);
                    break;
                case GameState.gameplay:
                    gameplay.Draw2D(gameTime, spriteBatch);
                    break;
            }
            // The LIVE message, message boxes and fade draw over every screen, in that order.
            LiveDisplayMessage.CustomDraw(gameTime, spriteBatch);
            MessageBoxManager.Draw(gameTime, spriteBatch);
            Fade.Draw(gameTime, spriteBatch);
            // The games menu draws above the fade; its last argument is 1 minus fadeIn's position,
            // so a position of 0.2 passes 0.8.
            if (gameState == GameState.games)
                gamesMenu.Draw(gameTime, spriteBatch, 1f - Fade.fadeIn.TransitionPosition);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
