/*
 * Builds the whole game world in code before the engine starts the scene, after which the game's
 * own scripts run it. Build runs in a fixed order: the HUD manager's object, the services, the
 * world, then the menu and game canvases. The static fields h, tutorial and combo carry objects
 * made in one step into the next, so World must run before GameCanvas. Buttons are wired straight
 * to the HUD manager's handlers, and each prefab is built once and handed to EngineHost under a
 * resource path. Program reads back stats and canvases to print the score and walk the UI.
 */
using System.Collections.Generic;
using ObroVik;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The game's scene and prefabs, built in code: every object the scripts look up by name, path or
/// tag, every component with the fields a scene's inspector would set, and the assets they load.
/// Art is absent; sizes and positions are plain world units (camera of size 10 at the origin).
/// </summary>
public static class Scene
{
    /// <summary>
    /// Every world object is placed relative to this point: the ball 5 units above it, the spectrum
    /// 2 above, the shadow 0.6 below and the floor 3 below, with the score lines at the same
    /// height.
    /// </summary>
    const float PlatformX = -1f, PlatformY = -6f;
    /// <summary>
    /// BallTrajectory predicts with g = gravityScale × mass × 0.461184, so the project's gravity is
    /// set to match the ball's mass: a bounce of 30 units/s then climbs about 16 units.
    /// </summary>
    const float BallMass = 60f, GravityPerMass = 0.49f * 0.98f * 0.98f * 0.98f;

    /// <summary>
    /// Read by Program's show command for the run's score and its best.
    /// </summary>
    public static TTStatisticsManager stats;
    /// <summary>
    /// The roots that Program's show command walks, menu first, then game.
    /// </summary>
    public static Transform[] canvases;

    /// <summary>
    /// The HUD manager, and the world objects the game HUD wires too.
    /// </summary>
    static TTHudManager h;
    /// <summary>
    /// Made in World and read again in GameCanvas, which gives the tutorial its hint text;
    /// GameCanvas would meet null here if it ran first.
    /// </summary>
    static Tutorial tutorial;
    /// <summary>
    /// Made in World with its effects on the scenery; GameCanvas later gives it its panel, animator
    /// and text.
    /// </summary>
    static ComboModeManager combo;

    /// <summary>
    /// Program calls this once, before EngineHost.StartScene, so every object and field below
    /// exists when the scene starts.
    /// </summary>
    public static void Build()
    {
        // Gravity points down at 60 × 0.46118408 ≈ 27.67 units/s², so a bounce of 30 units/s rises
        // 30² / (2 × 27.67) ≈ 16.3 units.
        Physics2D.gravity = new Vector2(0, -BallMass * GravityPerMass);

        // The HUD manager's object comes first, so it wakes first and loads the data (as a script
        // execution order would have it); its fields are set once the scene below exists.
        GameObject gameManager = Obj("GameManager");
        // The manager's fields are filled by the later steps, which also pass its handlers to the
        // buttons they make.
        h = gameManager.AddComponent<TTHudManager>();
        // Input, network check and performance controller share the GameManager object; World
        // fills in the performance controller's references later.
        h.inputListener = gameManager.AddComponent<InputListener>();
        h.networkCheck = gameManager.AddComponent<NetworkCheck>();
        h.performanceLevelController = gameManager.AddComponent<PerformanceLevelController>();

        Services();
        World();
        // The canvases come last, once the world objects that the HUD and combo references point
        // to exist.
        GameObject menuCanvas = MenuCanvas();
        GameObject gameCanvas = GameCanvas();
        // This order is the order in which show prints the screens.
        canvases = new[] { menuCanvas.transform, gameCanvas.transform };
    }

    static void Services()
    {
        // Holds the game-wide managers; the statistics manager is kept in stats for Program.
        GameObject services = Obj("GameServices");
        services.AddComponent<TTGameFlow>();
        TTAudioManager audio = services.AddComponent<TTAudioManager>();
        stats = services.AddComponent<TTStatisticsManager>();
        services.AddComponent<GameSpeedManager>();
        services.AddComponent<AudioListener>();
        audio.bgAudioHolder = Obj("BgAudio", services);
        audio.sfxAudioHolder = Obj("SfxAudio", services);
        // Two background sources and six effect sources, named Bg1 and Bg2, Sfx1 to Sfx6, as
        // children of the holders the audio manager is given.
        for (int i = 1; i <= 2; i++) Add<AudioSource>("Bg" + i, audio.bgAudioHolder);
        for (int i = 1; i <= 6; i++) Add<AudioSource>("Sfx" + i, audio.sfxAudioHolder);
        audio.comboAudioSource = Add<AudioSource>("ComboMusic", services);
        // Combo music gets its own looping source, apart from the background holder.
        audio.comboAudioSource.clip = Music("combo");
        audio.comboAudioSource.loop = true;
        // Every music clip loads from Audio/Music/ under the name given; the break clips are named
        // brake1 and brake2.
        audio.intro = Music("intro");
        audio.loops = new List<AudioClip> { Music("loop1"), Music("loop2"), Music("loop3") };
        audio.breaks = new List<AudioClip> { Music("brake1"), Music("brake2") };
        audio.comboStartSfx = Music("combo_start");
        audio.soundsData = TTResourceLoader.GetData<ScriptableSounds>("SoundsData");
    }

    /// <summary>
    /// The camera, platform, ball, trajectory and scenery, and combo mode's effects on them.
    /// </summary>
    static void World()
    {
        // Camera
        GameObject camGO = Obj("Main Camera");
        // The tag lets Camera.main find this camera.
        camGO.tag = "MainCamera";
        // Ten units back on z, looking at the plane z = 0, where Obj puts every object.
        camGO.transform.position = new Vector3(0, 0, -10);
        Camera cam = camGO.AddComponent<Camera>();
        // Half the view's height: the camera sees y from -10 to 10.
        cam.orthographicSize = 10;
        camGO.AddComponent<AudioListener>();
        BloomOptimized bloom = camGO.AddComponent<BloomOptimized>();
        CameraController2 camera = camGO.AddComponent<CameraController2>();
        // DeathVisual moves with the camera as its child.
        camera.deathVisual = Obj("DeathVisual", camGO);
        // The right edge of the zoomed-out view: a landing beyond it starts the arc red.
        Transform rightEdge = Obj("RightEdgeMarker", camGO, 20).transform;

        // Platform: the body (kinematic rigidbody, trajectory markers) holds the centre and the two
        // sides, each side growing outwards from the centre's edge as its x scale (its width)
        // grows. Their colliders reach deep below the top, so a fast ball cannot pass in one step.
        GameObject platform = Obj("Platform", null, PlatformX, PlatformY);
        // The platform's root carries its three scripts; Body under it holds the parts that move
        // together.
        PlatformController2 pc = platform.AddComponent<PlatformController2>();
        PlatformSides sides = platform.AddComponent<PlatformSides>();
        PlatformColors colors = platform.AddComponent<PlatformColors>();
        GameObject body = Obj("Body", platform);
        // Kinematic, so it moves only when a script moves it, never under gravity or from hits.
        body.AddComponent<Rigidbody2D>().isKinematic = true;
        // Both markers are triggers centred on the body and 6 tall; the yellow spans 3 units each
        // side of the centre and the green only 1, so the green lies inside the yellow.
        Box(Obj("YellowMarker", body), 6, 6, true).gameObject.tag = "YellowTragectoryMarker";
        Box(Obj("GreenMarker", body), 2, 6, true).gameObject.tag = "GreenTragectoryMarker";
        // The centre sits on the body, its strokes half a unit either side of it, and the two
        // sides one unit out from it.
        colors.centerSR = Sprite("Center", body);
        colors.leftStrokeSR = Sprite("LeftStroke", colors.centerSR.gameObject, -0.5f);
        colors.rightStrokeSR = Sprite("RightStroke", colors.centerSR.gameObject, 0.5f);
        colors.leftSideSR = Sprite("Left", body, -1);
        colors.rightSideSR = Sprite("Right", body, 1);
        // Each box is 1 wide and 4 tall with its top at the object's y. The sides' boxes are
        // offset half their width outward, so their inner edge stays on the side's origin: a side
        // scaled to 2 in x reaches 2 units out from there.
        Box(colors.centerSR.gameObject, 1, 4, false).offset = new Vector2(0, -2);
        Box(colors.leftSideSR.gameObject, 1, 4, false).offset = new Vector2(-0.5f, -2);
        Box(colors.rightSideSR.gameObject, 1, 4, false).offset = new Vector2(0.5f, -2);
        // White for normal, red for a break, green for a perfect, magenta for combo mode.
        colors.normalCenterColor = colors.normalMarginsColor = colors.normalSideColor = Color.white;
        colors.breakSideColor = colors.comboBreakSideColor = Color.red;
        colors.perfectSideColor = colors.comboPerfectSideColor = Color.green;
        colors.comboCenterColor = colors.comboMarginsColor = colors.comboSideColor = Color.magenta;
        // Controller and sides share the one body object as their platformRB.
        sides.platformRB = pc.platformRB = body;
        sides.centerBody = colors.centerSR.gameObject;
        sides.leftBody = colors.leftSideSR.gameObject;
        sides.rightBody = colors.rightSideSR.gameObject;
        // Registered as prefabs, so they leave the scene; each copy carries a dynamic rigidbody
        // and falls under the gravity set in Build.
        sides.leftSideFallingPiecePrefab = Prefab("Prefabs/LeftSidePiece", FallingPiece("LeftSidePiece"));
        sides.rightSideFallingPiecePrefab = Prefab("Prefabs/RightSidePiece", FallingPiece("RightSidePiece"));
        pc.effects = Obj("PerfectEffects", platform);
        pc.platformSides = sides;
        pc.platformColors = colors;
        // Linear from (0, 0) to (1, 1), so the curve returns its input.
        pc.speedCurve = AnimationCurve.Linear(0, 0, 1, 1);

        // Not a child of the platform: it is handed the platform's transforms instead and starts
        // 0.6 below it.
        PlatformShadow shadow = Add<PlatformShadow>("PlatformShadow", null, PlatformX, PlatformY - 0.6f);
        shadow.platformTransform = platform.transform;
        shadow.centerTransform = sides.centerBody.transform;
        shadow.leftTransform = sides.leftBody.transform;
        shadow.rightTransform = sides.rightBody.transform;
        shadow.imageTransform = Sprite("ShadowImage", shadow.gameObject).transform;

        // Ball
        GameObject ball = Obj("Ball", null, PlatformX, PlatformY + 5);
        ball.tag = "Ball";
        ball.AddComponent<CircleCollider2D>().radius = 0.3f;
        Rigidbody2D ballRb = ball.AddComponent<Rigidbody2D>();
        // The same BallMass that Build's gravity is scaled by.
        ballRb.mass = BallMass;
        BallController2 bc = ball.AddComponent<BallController2>();
        ball.AddComponent<TrailRenderer>();
        BallTrail trail = ball.AddComponent<BallTrail>();
        // One curve object shared by all three fields, falling from 1 at time 0 to 0 at time 1.
        trail.trailTimeCurve = trail.whiteWidthCurve = trail.perfectAnimationCurve = AnimationCurve.Linear(0, 1, 1, 0);
        // Two separate materials, both on the Sprites/Default shader.
        trail.whiteMaterial = new Material(Shader.Find("Sprites/Default"));
        trail.perfectMaterial = new Material(Shader.Find("Sprites/Default"));
        trail.whiteGradient = Grad(Color.white);
        trail.perfectGradient = Grad(Color.yellow);
        BallVisualEffects ballFx = ball.AddComponent<BallVisualEffects>();
        ballFx.imageHolder = Sprite("BallImage", ball).gameObject;
        ballFx.perfectBounceParticles = Obj("PerfectParticles", ball);
        ballFx.thudEffect = Obj("Thud", ball);
        ballFx.rb = ballRb;

        // The trajectory: its finder (a small trigger, moved to the predicted landing point)
        // tells it, through its kinematic rigidbody, when a platform marker is under that point.
        GameObject trajGO = Obj("BallTrajectory");
        trajGO.AddComponent<LineRenderer>();
        trajGO.AddComponent<Rigidbody2D>().isKinematic = true;
        BallTrajectory traj = trajGO.AddComponent<BallTrajectory>();
        GameObject finder = Obj("PlatformFinder", trajGO);
        CircleCollider2D finderCol = finder.AddComponent<CircleCollider2D>();
        finderCol.isTrigger = true;
        finderCol.radius = 0.1f;
        traj.platformFinder = finder.transform;
        traj.hitMarker = Sprite("HitMarker", trajGO);
        traj.rb = ballRb;
        // Both fields start out as one shared empty array.
        traj.positionsHit = traj.positionsMiss = new Vector3[0];
        // The marker made in the camera section, a camera child 20 units to the right.
        traj.rightEdgeMarker = rightEdge;
        traj.greenGradient = Grad(Color.green);
        traj.yellowGradient = Grad(Color.yellow);
        traj.redGradient = Grad(Color.red);
        traj.buildupGradient = Grad(Color.yellow);

        // Score lines, floor, spectrum, sky and background
        ScoreLineManager scoreLines = Add<ScoreLineManager>("ScoreLines", null, 0, PlatformY);
        scoreLines.cameraTransform = camGO.transform;
        scoreLines.scoreLinePrefab = Prefab("Prefabs/ScoreLine", ScoreLinePrefab());
        pc.scoreLineManager = scoreLines;

        FloorManager floor = Add<FloorManager>("Floor", null, 0, PlatformY - 3);
        floor.cameraTransform = camGO.transform;
        floor.linesParent = Obj("FloorLines", floor.gameObject).transform;
        floor.normalLightsTransform = Obj("NormalLights", floor.gameObject).transform;
        floor.comboLightsTransform = Obj("ComboLights", floor.gameObject).transform;
        // A standalone tile with index 0 is the prefab the floor lines are given; each line prefab
        // also carries two tiles of its own, index 1 and 2.
        GameObject tile = Prefab("Prefabs/FloorTile", FloorTile(null, 0));
        floor.floorLineNormalPrefab = Prefab("Prefabs/FloorLineNormal", FloorLinePrefab("FloorLineNormal", tile));
        // Normal and light lines are built alike; only their names and paths differ.
        floor.floorLineLightPrefab = Prefab("Prefabs/FloorLineLight", FloorLinePrefab("FloorLineLight", tile));

        // Two units above the platform, at y -4.
        SpectrumManager spectrum = Add<SpectrumManager>("Spectrum", null, 0, PlatformY + 2);
        spectrum.cameraTransform = camGO.transform;
        spectrum.spectrumLinePrefab = Prefab("Prefabs/SpectrumLine", SpectrumLinePrefab());
        // The normal and combo backgrounds are children of the spectrum.
        spectrum.bgNormalGO = Obj("SpectrumBgNormal", spectrum.gameObject);
        spectrum.bgComboGO = Obj("SpectrumBgCombo", spectrum.gameObject);

        SkyManager sky = Add<SkyManager>("Sky", null, 0, 5);
        sky.cameraTransform = camGO.transform;
        SkyElement clouds = Add<SkyElement>("Clouds", sky.gameObject);
        // Clouds range over x from -15 to 15 with an xSpeed of -5; the stars share the range, get
        // no speed here, and support combo through their normal and combo children.
        clouds.xRange = new FloatRange(-15, 15);
        clouds.xSpeed = -5;
        SkyElement stars = Add<SkyElement>("Stars", sky.gameObject);
        stars.xRange = new FloatRange(-15, 15);
        stars.supportCombo = true;
        stars.normalGO = Obj("StarsNormal", stars.gameObject);
        stars.comboGO = Obj("StarsCombo", stars.gameObject);

        BackgroundController background = Add<BackgroundController>("Background");
        background.camera = cam;
        // Two background tiles scaled 20 by 20, the second moved right by that same 20.
        Obj("BgTile1", background.gameObject).transform.localScale = new Vector3(20, 20, 1);
        Obj("BgTile2", background.gameObject, 20).transform.localScale = new Vector3(20, 20, 1);

        // The controller added to GameManager in Build gets the spectrum, floor and trajectory
        // here, and the stars go on its light-mode list.
        PerformanceLevelController performance = h.performanceLevelController;
        performance.spectrum = spectrum;
        performance.floor = floor;
        performance.trajectory = traj;
        performance.deactivateInLightMode.Add(stars.gameObject);

        // Menu-only and run-only scenery
        RotateInMenu menuBall = Add<RotateInMenu>("MenuBall", null, 0, 2);
        menuBall.target = Sprite("MenuBallModel", menuBall.gameObject).gameObject;
        HideInMenu runLights = Add<HideInMenu>("RunLights");
        runLights.target = Obj("RunLightsImage", runLights.gameObject);
        HideInRun menuLights = Add<HideInRun>("MenuLights");
        menuLights.target = Obj("MenuLightsImage", menuLights.gameObject);
        // The HUD manager gets the Animator on MenuParticles.
        h.menuParticlesAnimator = Add<Animator>("MenuParticles");

        // The tutorial, and the references between platform, ball, trajectory and camera
        tutorial = Add<Tutorial>("Tutorial");
        // One tutorial object is shared by the platform, the trajectory and the ball.
        pc.tutorial = traj.tutorial = bc.tutorial = tutorial;
        camera.platformTransform = platform.transform;
        // Camera and platform both point at the same ball controller.
        camera.ball = pc.ball = bc;
        bc.ballTrail = trail;
        bc.ballVisualEffects = ballFx;
        bc.ballTrajectory = traj;

        // Combo mode's effects in the world (its panel is in the game HUD)
        combo = Add<ComboModeManager>("ComboMode");
        combo.scoreLineManager = scoreLines;
        combo.floorManager = floor;
        combo.spectrumManager = spectrum;
        combo.rippleEffects = Obj("Ripples", combo.gameObject);
        combo.bloomEffect = bloom;
        combo.bloomEffectBrightValue = 0.5f;
        // Platform and platform colours share the same combo manager.
        pc.comboModeManager = colors.comboModeManager = combo;
    }

    /// <summary>
    /// The menu and the screens over it: settings, game over, how to play, notices.
    /// </summary>
    static GameObject MenuCanvas()
    {
        GameObject menuCanvas = Obj("MenuCanvas");
        // Program's click finds buttons by name and invokes their onClick directly, not through
        // pointer events.
        menuCanvas.AddComponent<Canvas>();
        GameObject mainScreen = Ui("MainScreen", menuCanvas);
        // The RectTransform that Ui added.
        h.mainScreen = mainScreen.GetComponent<RectTransform>();
        GameObject menuHud = Obj("MenuHud", mainScreen);
        h.menuHud = menuHud;
        // Also the logo's playGameButton; in the menu it breathes out to 1.1 times its size.
        GameObject play = Btn("PlayButton", menuHud, h.PlayButtonClicked);
        play.AddComponent<BreathInMenu>().breathOut = new Vector3(1.1f, 1.1f, 1);
        Btn("SettingsButton", menuHud, h.OpenSettingsButtonClicked);
        h.howToPlayButton = Btn("HowToPlayButton", menuHud, h.HowToPlayButtonClicked);
        // The purchase handler is passed the product id "noads".
        h.noAdsButton = Btn("NoAdsButton", menuHud, () => h.PurchaseButtonClicked("noads"));
        Btn("LeaderboardButton", menuHud, h.LeaderboardButtonClicked);
        Btn("AchievementsButton", menuHud, h.AchivementsButtonClicked);
        Btn("RateUsButton", menuHud, h.RateUsButtonClicked);
        Btn("MoreAppsButton", menuHud, h.MoreAppsClicked);
        h.debugButton = Btn("DebugButton", menuHud, h.DebugButtonClicked);
        h.buildVersionText = Txt("BuildVersionText", menuHud);
        GameObject campaign = Obj("NativeCampaign", menuHud);
        campaign.AddComponent<RawImage>();
        campaign.AddComponent<Button>();
        // NativeCampaign has an image and a button, with an Image child given to its bgRt field.
        campaign.AddComponent<NativeCampaignBG>().bgRt = Add<Image>("NativeCampaignBg", campaign);

        // The debug panel sits inside the menu HUD.
        DebugPanel(menuHud);

        GameObject logoGO = Obj("Logo", mainScreen);
        h.logo = logoGO.AddComponent<Logo>();
        h.logo.logo = Obj("LogoImage", logoGO);
        h.logo.logo.AddComponent<SwingInMenu>();
        // The "TAP TO PLAY" text is the logo's hint.
        h.logo.hint = Txt("PlayHint", logoGO, "TAP TO PLAY").gameObject;
        h.logo.playGameButton = play;

        // Hud leaves it inactive; the settings animator sits on it.
        GameObject settings = Hud("SettingsHud", mainScreen);
        h.settingsHud = settings;
        h.settingsAnimator = settings.AddComponent<Animator>();
        Btn("CloseSettingsButton", settings, h.CloseSettingsButtonClicked);
        // In each pair the On button passes false and the Off button true; the HUD manager holds
        // both buttons of every pair.
        h.musicIsOnButton = Btn("MusicOnButton", settings, () => h.MusicToggleChanged(false));
        h.musicIsOffButton = Btn("MusicOffButton", settings, () => h.MusicToggleChanged(true));
        h.soundIsOnButton = Btn("SoundOnButton", settings, () => h.SoundToggleChanged(false));
        h.soundIsOffButton = Btn("SoundOffButton", settings, () => h.SoundToggleChanged(true));
        h.vibrateIsOnButton = Btn("VibrateOnButton", settings, () => h.VibrateToggleChanged(false));
        h.vibrateIsOffButton = Btn("VibrateOffButton", settings, () => h.VibrateToggleChanged(true));
        h.restorePurcahseButton = Btn("RestorePurchaseButton", settings, h.RestoreButtonClicked);
        h.socialConnectButton = Btn("SocialConnectButton", settings, h.SocialConnectButtonClicked);
        h.socialDisconnectButton = Btn("SocialDisconnectButton", settings, h.SocialDisconnectButtonClicked);
        Btn("TermsOfUseButton", settings, h.TermsOfUseButtonClicked);
        Btn("PrivacyPolicyButton", settings, h.PrivacyPolicyButtonClicked);

        // Game over: its Panel's children are looked up by name while the rate-us prompt shows.
        GameObject gameover = Hud("GameoverHud", mainScreen);
        h.gameoverHud = gameover;
        h.gameoverAnimator = gameover.AddComponent<Animator>();
        GameObject panel = Obj("Panel", gameover);
        // Tapping TapToContinueImage calls the close-game-over handler.
        Btn("TapToContinueImage", panel, h.CloseGameoverHudButtonClicked);
        // The score group holds the rainbow image, the score texts, and the NEW BEST! and BEST
        // labels.
        GameObject score = Obj("Score", panel);
        Add<Image>("RainbowImage", score).color = Color.white;
        h.gameoverScoreText = Txt("GameoverScoreText", score);
        h.gameoverBestScoreText = Txt("GameoverBestScoreText", score);
        h.gameoverNewHighscoreGO = Txt("GameoverNewHighscore", score, "NEW BEST!").gameObject;
        h.gameoverBestScoreGO = Txt("GameoverBest", score, "BEST").gameObject;
        Btn("GameoverSettingsButton", panel, h.OpenSettingsButtonClicked);
        Btn("GameoverLeaderboardButton", panel, h.LeaderboardButtonClicked);

        // How to play, no internet, rate us, restore purchase, splash reset and the start panel
        // are all hidden HUDs under the main screen.
        h.howToPlayHud = Hud("HowToPlayHud", mainScreen);
        Btn("CloseHowToPlayButton", h.howToPlayHud, h.CloseHowToPlayButtonClicked);
        Btn("ReplayTutorialButton", h.howToPlayHud, h.ReplayTutorialButtonClicked);
        h.noInternetHud = Hud("NoInternetHud", mainScreen);
        Txt("NoInternetText", h.noInternetHud, "No internet connection");
        Btn("NoInternetOkButton", h.noInternetHud, h.NoInternetOkButtonClicked);
        h.rateUsHud = Hud("RateUsHud", mainScreen);
        // The rate button gets two listeners, run in the order added: first the rate handler, then
        // closing the prompt.
        GameObject rate = Btn("RateButton", h.rateUsHud, h.RateUsButtonClicked);
        rate.GetComponent<Button>().onClick.AddListener(h.CloseRateUsHud);
        Btn("RateUsLaterButton", h.rateUsHud, h.CloseRateUsHud);
        Btn("RateUsNeverButton", h.rateUsHud, h.CloseRateUsHudWithNeverShowAgain);
        h.restorePurchaseHud = Hud("RestorePurchaseHud", mainScreen);
        h.restorePurchaseText = Txt("RestorePurchaseText", h.restorePurchaseHud);
        Btn("RestorePurchaseCloseButton", h.restorePurchaseHud, h.CloseRestorePurchaseHudClicked);
        h.splashResetHud = Hud("SplashResetHud", mainScreen);
        h.appStartBlackPanel = Hud("AppStartBlackPanel", mainScreen);
        // MyLogo and TextTemp sit directly under the canvas, outside the main screen.
        h.myLogo = Obj("MyLogo", menuCanvas);
        h.textTemp = Txt("TextTemp", menuCanvas, "BOUNCE").gameObject;
        return menuCanvas;
    }

    /// <summary>
    /// The debug panel, closed at start: the parameter panels go into its DebugContent.
    /// </summary>
    static void DebugPanel(GameObject menuHud)
    {
        GameObject debugPanel = Obj("DebugPanel", menuHud);
        h.debugDialog = debugPanel;
        // The close button calls the same handler as the menu's DebugButton.
        Btn("DebugCloseButton", debugPanel, h.DebugButtonClicked);
        Btn("ResetGameButton", debugPanel, () => h.DebugActionButtonClicked("ResetGame"));
        Btn("ResetAppButton", debugPanel, h.DebugResetAppButtonClicked);
        SavePanelControl save = Add<SavePanelControl>("SavePanel", debugPanel);
        // Save and load both use the fixed setup name "Setup1".
        Btn("SaveButton", save.gameObject, () => save.Save("Setup1"));
        LoadPanelControl load = Add<LoadPanelControl>("LoadPanel", debugPanel);
        Btn("LoadButton", load.gameObject, () => load.Load("Setup1"));
        // Its plus and minus buttons call the panel's own handlers.
        PlusMinusPanelController plusMinus = Add<PlusMinusPanelController>("gameSpeedPlusMinusPanel", debugPanel);
        Btn("PlusButton", plusMinus.gameObject, plusMinus.PlusButtonClicked);
        Btn("MinusButton", plusMinus.gameObject, plusMinus.MinusButtonClicked);
        // An ObjectCounter placed on a Text.
        Txt("ObjectCounter", debugPanel).gameObject.AddComponent<ObjectCounter>();
        PlatformCollisionsHolder collisions = Add<PlatformCollisionsHolder>("PlatformCollisions", debugPanel);
        // i runs -1, 0, 1: BounceLeft at x -1, BounceCenter at 0, BounceRight at 1. Each Direction
        // child is turned -20·i degrees (left 20, centre 0, right -20), with a bounce force of 10.
        for (int i = -1; i <= 1; i++)
        {
            GameObject part = Obj(i < 0 ? "BounceLeft" : i == 0 ? "BounceCenter" : "BounceRight", collisions.gameObject, i);
            part.AddComponent<LineRenderer>();
            BounceDirection bounce = part.AddComponent<BounceDirection>();
            bounce.bounceForce = 10;
            bounce.bounceDirection = Obj("Direction", part);
            bounce.bounceDirection.transform.localEulerAngles = new Vector3(0, 0, -20 * i);
        }
        Btn("UpdateTrajectoriesButton", collisions.gameObject, collisions.UpdateAllTrajectories);
        Btn("ShowTrajectoriesButton", collisions.gameObject, collisions.ShowHideAllTrajectories);
        // The nested calls build ParamsScroll under the panel first, then Viewport, then
        // DebugContent, whose debug manager takes the parameter panels.
        GameObject debugContent = Obj("DebugContent", Obj("Viewport", Obj("ParamsScroll", debugPanel)));
        h.debugManager = debugContent.AddComponent<TTDebugManager>();
        // Switched off after all its children exist, so Program's Shown finds none of its buttons
        // until the panel is opened.
        debugPanel.SetActive(false);
        RegisterDebugPanelPrefabs();
    }

    /// <summary>
    /// The run's screens: score, pause, revive.
    /// </summary>
    static GameObject GameCanvas()
    {
        GameObject gameCanvas = Obj("GameCanvas");
        gameCanvas.AddComponent<Canvas>();
        // The best-score text and icon sit directly under GameScreen, outside GameHud.
        GameObject gameScreen = Ui("GameScreen", gameCanvas);
        h.gameBestScoreText = Txt("BestScoreText", gameScreen);
        h.gameBestScoreIcon = Obj("BestScoreIcon", gameScreen);
        GameObject gameHud = Hud("GameHud", gameScreen);
        // The score text starts at "0".
        h.gameScoreText = Txt("ScoreText", gameHud, "0");
        h.pauseButton = Btn("PauseButton", gameHud, h.PauseButtonClicked);
        h.levelLoadingText = Txt("LevelLoadingText", gameHud, "Loading...").gameObject;
        // Built here inside GameHud but handed to combo mode at the end of this method.
        GameObject comboPanel = Obj("ComboPanel", gameHud);
        GameObject prompts = Obj("Prompts", gameHud);
        TTPromptsHudController promptsCtl = prompts.AddComponent<TTPromptsHudController>();
        // The first lines read GO!, CHECKPOINT and RESCUED; the second lines start empty.
        promptsCtl.runStartPrompt = Prompt("RunStartPrompt", prompts, "GO!");
        promptsCtl.checkpointPrompt = Prompt("CheckpointPrompt", prompts, "CHECKPOINT");
        promptsCtl.collectAstronautPrompt = Prompt("CollectAstronautPrompt", prompts, "RESCUED");

        GameObject pause = Hud("PauseHud", gameScreen);
        h.pauseAnimator = pause.AddComponent<Animator>();
        Btn("ResumeButton", pause, h.ResumeButtonClicked);
        Btn("ExitButton", pause, h.ExitFromPauseButtonClicked);
        Btn("HomeButton", pause, h.HomeButtonClicked);
        Btn("PauseSettingsButton", pause, h.OpenSettingsButtonClicked);

        // Hidden with its animator, the score texts, three buttons and a countdown that has a text
        // and a progress image.
        GameObject revive = Hud("ReviveHud", gameScreen);
        h.reviveAnimator = revive.AddComponent<Animator>();
        h.reviveScoreText = Txt("ReviveScoreText", revive);
        h.reviveBestScoreText = Txt("ReviveBestScoreText", revive);
        h.reviveNewHighscoreGO = Txt("ReviveNewHighscore", revive, "NEW BEST!").gameObject;
        h.reviveBestScoreGO = Txt("ReviveBest", revive, "BEST").gameObject;
        // ReviveAdButton and ReviveVideoButton call two different handlers.
        Btn("ReviveAdButton", revive, h.WatchRVForContinueButtonClicked);
        Btn("ReviveVideoButton", revive, h.WatchRVForContinueDelayed);
        Btn("SkipReviveButton", revive, h.SkipReviveClicked);
        h.reviveCounter = Add<ReviveCountdownProgressBar>("ReviveCounter", revive);
        h.reviveCounter.counterText = Txt("ReviveCounterText", h.reviveCounter.gameObject);
        h.reviveCounter.progressImage = Add<Image>("ReviveProgress", h.reviveCounter.gameObject);
        h.tapAfterRVHud = Hud("TapAfterRVHud", gameScreen);
        Btn("TapAfterRVButton", h.tapAfterRVHud, h.TapAfterRVHudClicked);
        h.blackFaderForRunStart = Hud("BlackFader", gameScreen);

        // combo and tutorial were made in World, which must already have run.
        combo.comboGO = comboPanel;
        combo.animator = comboPanel.AddComponent<Animator>();
        combo.comboText = Txt("ComboText", comboPanel);
        tutorial.hint = Txt("TutorialHint", gameHud, "HOLD TO MOVE").gameObject;

        // The RectTransform that Ui added.
        h.gameScreen = gameScreen.GetComponent<RectTransform>();
        h.gameHud = gameHud;
        h.pauseHud = pause;
        h.reviveHud = revive;
        h.scoreColor = Color.white;
        h.bestScoreColor = Color.yellow;
        h.someLieCurve = AnimationCurve.Linear(0, 0, 1, 1);
        return gameCanvas;
    }

    /// <summary>
    /// The debug panel's prefabs, loaded by DataHolder from Resources at Hud/name. Their inputs are
    /// bound to their controllers as a prefab's inspector would bind them.
    /// </summary>
    static void RegisterDebugPanelPrefabs()
    {
        // The header panel prefab at Hud/HeaderPanel, with a single Text child named Text.
        Txt("Text", Prefab("Hud/HeaderPanel", Obj("HeaderPanel")));

        GameObject free = DebugPanel("FreeParamPanel", "InputField");
        FreeParamPanelController freeCtl = free.AddComponent<FreeParamPanelController>();
        // Program's type command sets the field's text and invokes onEndEdit, which reaches
        // ValueChanged with that text.
        free.transform.Find("InputField").GetComponent<InputField>().onEndEdit.AddListener(freeCtl.ValueChanged);

        GameObject toggle = DebugPanel("ToggleParamPanel");
        TogglePanelController toggleCtl = toggle.AddComponent<TogglePanelController>();
        // Program's click flips isOn, which in Unity UI raises onValueChanged and so reaches
        // ToggleValueChanged.
        Add<Toggle>("Toggle", toggle).onValueChanged.AddListener(toggleCtl.ToggleValueChanged);

        // The vector panels get their inputs but no controller or listeners here.
        DebugPanel("Vector2Panel", "InputFieldX", "InputFieldY");
        DebugPanel("Vector3Panel", "InputFieldX", "InputFieldY", "InputFieldZ");

        GameObject floatRange = DebugPanel("FloatRangePanel", "InputFieldMin", "InputFieldMax");
        FloatRangePanelController floatCtl = floatRange.AddComponent<FloatRangePanelController>();
        GameObject intRange = DebugPanel("IntRangePanel", "InputFieldMin", "InputFieldMax");
        IntRangePanelController intCtl = intRange.AddComponent<IntRangePanelController>();
        // Passing true includes inactive children; each listener drops the typed text and calls
        // ValueChanged with no argument.
        foreach (InputField input in floatRange.GetComponentsInChildren<InputField>(true))
        {
            input.onEndEdit.AddListener(text => floatCtl.ValueChanged());
        }
        foreach (InputField input in intRange.GetComponentsInChildren<InputField>(true))
        {
            input.onEndEdit.AddListener(text => intCtl.ValueChanged());
        }
    }

    /// <summary>
    /// Registers the panel at Hud/name with a Text child and one InputField per extra name; with no
    /// names, as for the toggle panel, only Text.
    /// </summary>
    static GameObject DebugPanel(string name, params string[] inputs)
    {
        GameObject panel = Prefab("Hud/" + name, Obj(name));
        Txt("Text", panel);
        foreach (string input in inputs)
        {
            Add<InputField>(input, panel);
        }
        return panel;
    }

    static GameObject ScoreLinePrefab()
    {
        GameObject go = Obj("ScoreLine");
        ScoreLine line = go.AddComponent<ScoreLine>();
        // A trigger 60 wide and 2 tall, centred on the line.
        Box(go, 60, 2, true);
        line.scoreText = Txt("ScoreText", go);
        line.normalOnGO = Obj("NormalOn", go);
        line.normalOffGO = Obj("NormalOff", go);
        line.comboOnGO = Obj("ComboOn", go);
        line.comboOffGO = Obj("ComboOff", go);
        line.noramlFontColor = Color.white;
        line.comboFontColor = Color.magenta;
        return go;
    }

    /// <summary>
    /// A floor line two units wide, holding two tiles chained entrance to exit.
    /// </summary>
    static GameObject FloorLinePrefab(string name, GameObject tilePrefab)
    {
        GameObject go = Obj(name);
        FloorLine line = go.AddComponent<FloorLine>();
        line.floorTilePrefab = tilePrefab;
        // Edges at x ±1 and tiles centred at ±0.5, each with its entrance 0.5 left of its centre
        // and its exit 0.5 right: tile 1 spans -1 to 0, its exit at 0 is tile 2's entrance, and
        // tile 2's exit meets the right edge at 1.
        line.leftEdge = Obj("LeftEdge", go, -1);
        line.rightEdge = Obj("RightEdge", go, 1);
        FloorTile(go, 1).transform.localPosition = new Vector3(-0.5f, 0, 0);
        FloorTile(go, 2).transform.localPosition = new Vector3(0.5f, 0, 0);
        return go;
    }

    static GameObject FloorTile(GameObject line, int index)
    {
        // Named FloorTile when standalone, Tile_1 or Tile_2 inside a line.
        SpriteRenderer sr = Sprite(line == null ? "FloorTile" : "Tile_" + index, line);
        FloorTile tile = sr.gameObject.AddComponent<FloorTile>();
        tile.index = index;
        tile.normalColor = Color.blue;
        tile.comboColor = Color.magenta;
        Obj("TileEntrance", sr.gameObject, -0.5f);
        Obj("TileExit", sr.gameObject, 0.5f);
        tile.lightModeNormalGO = Obj("LightNormal", sr.gameObject);
        tile.lightModeComboGO = Obj("LightCombo", sr.gameObject);
        return sr.gameObject;
    }

    /// <summary>
    /// A spectrum line two units wide (its x scale is its width) of seven stacked tiles.
    /// </summary>
    static GameObject SpectrumLinePrefab()
    {
        GameObject go = Obj("SpectrumLine");
        // x scale 2; the loop puts seven tiles 0.5 apart, from y 0 up to y 3.
        go.transform.localScale = new Vector3(2, 1, 1);
        SpectrumLine line = go.AddComponent<SpectrumLine>();
        for (int i = 0; i < 7; i++)
        {
            SpriteRenderer sr = Sprite("SpectrumTile" + i, go, 0, i * 0.5f);
            SpectrumTile tile = sr.gameObject.AddComponent<SpectrumTile>();
            tile.tileSR = sr;
            tile.normalColor = Color.cyan;
            tile.comboColor = Color.magenta;
            line.tiles.Add(tile);
        }
        return go;
    }

    static GameObject FallingPiece(string name)
    {
        // No parent, and a rigidbody left dynamic so each copy falls.
        GameObject go = Sprite(name, null).gameObject;
        go.AddComponent<Rigidbody2D>();
        return go;
    }

    static PromptHandler Prompt(string name, GameObject parent, string line1)
    {
        GameObject go = Obj(name, parent);
        // Program's show skips a canvas group whose alpha is 0.
        go.AddComponent<CanvasGroup>();
        PromptHandler prompt = go.AddComponent<PromptHandler>();
        // Line1 keeps its fixed text; only Line2 is given to the handler.
        Txt("Line1", go, line1);
        prompt.line2 = Txt("Line2", go);
        return prompt;
    }

    // ---- small builders ----

    static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            // Passing false keeps local values; localPosition is then set, so with a parent x and
            // y are relative to it, and z is always 0.
            go.transform.SetParent(parent.transform, false);
        }
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static T Add<T>(string name, GameObject parent = null, float x = 0, float y = 0) where T : Component
    {
        return Obj(name, parent, x, y).AddComponent<T>();
    }

    /// <summary>
    /// A screen-sized UI root whose anchors the HUD manager fits to the safe area.
    /// </summary>
    static GameObject Ui(string name, GameObject parent)
    {
        GameObject go = Obj(name, parent);
        go.AddComponent<RectTransform>();
        return go;
    }

    /// <summary>
    /// A HUD that starts hidden; the HUD manager shows it.
    /// </summary>
    static GameObject Hud(string name, GameObject parent)
    {
        GameObject go = Obj(name, parent);
        // Inactive, so Program's Shown ignores it and Show skips it until it is switched on.
        go.SetActive(false);
        return go;
    }

    static GameObject Btn(string name, GameObject parent, UnityAction onClick)
    {
        GameObject go = Obj(name, parent);
        // Program's click finds the Button by its name or parent/name and takes the first match.
        go.AddComponent<Image>();
        go.AddComponent<Button>().onClick.AddListener(onClick);
        return go;
    }

    static Text Txt(string name, GameObject parent, string text = "")
    {
        Text t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    static SpriteRenderer Sprite(string name, GameObject parent, float x = 0, float y = 0)
    {
        // No sprite is assigned, since art is absent.
        return Add<SpriteRenderer>(name, parent, x, y);
    }

    static BoxCollider2D Box(GameObject go, float width, float height, bool trigger)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return box;
    }

    static Gradient Grad(Color color)
    {
        Gradient g = new Gradient();
        // Two keys of the same colour at full alpha give one flat colour along the whole gradient.
        g.SetKeys(new[] { new GradientColorKey(color, 0), new GradientColorKey(color, 1) },
            new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
        return g;
    }

    static AudioClip Music(string name)
    {
        return TTResourceLoader.GetAudioClip("Audio/Music/" + name);
    }

    /// <summary>
    /// Registers a prefab: the engine takes it out of the scene for Instantiate to copy.
    /// </summary>
    static GameObject Prefab(string path, GameObject go)
    {
        // The path is the one the game loads the prefab from.
        EngineHost.RegisterAsset(path, go);
        return go;
    }
}
