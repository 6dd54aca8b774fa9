/*
 * Sets up one golf lane scene inside the constructor. It finds the scene's named and tagged
 * objects, then builds the input, club, ball physics, camera, audio and UI objects around one
 * dispatcher, one CollisionDetector and one FlowBuilder, which they all share. Many of these
 * objects are built and then dropped, after receiving those shared services. A rules controller,
 * lane model and UI are chosen from whichever of the root model's local game, ladder match,
 * training or tutorial is set, checked in that order. The level controller is built partway
 * through, and its orientation manager, ball stopper, camera manager and loading view are handed
 * to it through setters once they exist. Ball properties and preferences are bound with OnChange
 * callbacks set to call now if assigned, so physics materials and global physics settings follow
 * later changes.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Talletra;
using Talletra.Logging;
using Talletra.Flows;
using Talletra.PubSub;
using Talletra.Animation;
using Talletra.Extensions;
using Talletra.Extensions.Math;
using Talletra.UI;
using Talletra.UI.IGUI;
using GolfMini;
using GolfMini.Model;

public class LevelConfiguration
{
    /// <summary>
    /// Built in the constructor and shared with the orientation manager, the club controls and the
    /// rules controllers of every game mode that takes a swing manager.
    /// </summary>
    private ClubSwingManager _clubSwingManager;
    /// <summary>
    /// Holds the club and its orientation, pitch-and-roll and yaw anchor points relative to the
    /// ball; the same instance goes to the swing manager, the orientation manager and the club
    /// controls.
    /// </summary>
    private ClubPositionManager _clubPositionManager;
    private CollisionIgnore _clubBaseCollisionIgnore;
    private CollisionIgnore _clubStickCollisionIgnore;
    private CollisionIgnore _trackCollisionIgnore;
    /// <summary>
    /// Central controller of the lane; some of its collaborators are supplied after construction
    /// through SetClubOrientationManager, SetBallStopper and SetCyclicDependencies, because they
    /// are only built later in this constructor.
    /// </summary>
    private LevelController _levelController;

    /// <summary>
    /// Builds and wires the whole lane. The work runs in the order it appears, and several objects
    /// must exist before the objects that receive them. useUnityRemote matters only in the editor,
    /// where it makes the touch controls be chosen.
    /// </summary>
    public LevelConfiguration(
        bool useUnityRemote, 
        bool isHighDpiDevice, 
        RootModel rootModel, 
        SceneSwitcher sceneSwitcher,
        IPlatform platform,
        IPointingDevice pointingDevice,
        IDelayedMethodInvoker delayedMethodInvoker,
        Preferences preferences,
        APIAccessor apiAccessor,
        DownloadedContentManager downloadedContentManager,
        ShopController shopController,
        BackButtonManager backButtonManager,
        EveryplayHelper everyplayHelper)
    {
        ILogger log = Logger.Current;
        // Every checkpoint message below is logged within this section; the section is closed when
        // the constructor leaves the using block, even by an exception.
        using (var _ = log.Section("LevelConfiguration"))
        {
            // Required objects are looked up by exact scene name, and a missing one throws at
            // once. Renaming any of these objects in the scene stops the lane from loading.
            GameObject ball = getGameObject("ball", assertNotNull: true);
            GameObject ballCenterPoint = getGameObject("ball center point", assertNotNull: true);
            GameObject ballDetect = getGameObject("ball ground detector collider", assertNotNull: true);

            GameObject club = getGameObject("club", assertNotNull: true);
            GameObject clubBase = getGameObject("club base", assertNotNull: true);
            GameObject clubMesh = getGameObject("club mesh", assertNotNull: true);
            GameObject clubHandleMesh = getGameObject("club handle mesh", assertNotNull: true);
            GameObject clubIronPlus3Mesh = getGameObject("club 2 mesh", assertNotNull: true);
            GameObject clubHandleIronPlus3Mesh = getGameObject("club 2 handle mesh", assertNotNull: true);
            GameObject clubBaseCenterPoint = getGameObject("club base center point", assertNotNull: true);
            GameObject rightSide = getGameObject("club base right side", assertNotNull: true);
            GameObject leftSide = getGameObject("club base left side", assertNotNull: true);
            GameObject clubBaseOrientationAnchorPoint = getGameObject("orientation anchor point", assertNotNull: true);
            GameObject clubBasePitchAndRollAnchorPoint = getGameObject("pitch and roll anchor point", assertNotNull: true);
            GameObject clubBaseYawAnchorPoint = getGameObject("yaw anchor point", assertNotNull: true);

            GameObject mainCamera = getGameObject("main camera", assertNotNull: true);
            GameObject teeingOffArea = getGameObject("teeing off area", assertNotNull: true);

            // Optional objects may be null. Each use below is guarded by a null check or passes
            // null on to a rules controller: the border line leads to the reset area, the
            // repositioning line to the reposition area and point finder, and the two paths to the
            // obstacle path engines.
            GameObject borderLine = getGameObject("border line", assertNotNull: false);
            GameObject resetAreaGameObject = getGameObject("reset area", assertNotNull: false);
            GameObject repositionningLine = getGameObject("repositionning line", assertNotNull: false);

            GameObject obstaclePath = getGameObject("obstacle path", assertNotNull: false);
            GameObject holePath = getGameObject("hole path", assertNotNull: false);

            // A copy of the main camera serves as the hitting mode camera. It goes to the camera
            // manager, to the mouse orientation controls as their camera, and to the occluding
            // objects transparency manager.
            GameObject hittingModeCamera = (GameObject)UnityEngine.Object.Instantiate(mainCamera);
            hittingModeCamera.name = "hitting mode camera";

            GameObject baseLayer = getGameObject("surrounding plane", assertNotNull: false);
            GameObject logicalPlateau = getGameObject("logical plateau", assertNotNull: false);
            GameObject nearPlane = getGameObject("near plane", assertNotNull: true);

            // May be null; the block at the workaround comment below then falls back to the object
            // tagged "logical hole".
            GameObject hole = GameObject.FindGameObjectWithTag("hole");
            // Tracks and borders are collected by tag, and either array may be empty. They go to
            // the elevation processor, the collision ignore lists, the bounce and drag helpers and
            // the ball audio.
            GameObject[] tracks = GameObject.FindGameObjectsWithTag("track");

            GameObject[] borders = GameObject.FindGameObjectsWithTag("border");

            log.Info("Checkpoint 1: Finished Retrieving gameobjects");

            // Passed only to the take-off detector: the ball has taken off once the club base is
            // farther than this from it.
            const float ClubToBallHitDistanceThreshold = 0.13f;

            // A lane override replaces the DefaultValue of the shared gameplay preference. With no
            // override, the default is left as it is. These writes come before the preferences
            // reach the swing manager.
            if (rootModel.CurrentLane.SwingSpeedOverride.HasValue)
            {
                preferences.GamePlay.SwingSpeed.DefaultValue = rootModel.CurrentLane.SwingSpeedOverride.Value;
            }
            if (rootModel.CurrentLane.MaxSwingSpeedOverride.HasValue)
            {
                preferences.GamePlay.MaxSwingSpeed.DefaultValue = rootModel.CurrentLane.MaxSwingSpeedOverride.Value;
            }
            if (rootModel.CurrentLane.MaxSwingDistanceOverride.HasValue)
            {
                preferences.GamePlay.MaxSwingDistance.DefaultValue = rootModel.CurrentLane.MaxSwingDistanceOverride.Value;
            }

            // The joint on the yaw anchor is passed to the swing manager as the vertical joint,
            // and the joint on the pitch-and-roll anchor as the horizontal joint.
            ConfigurableJoint vertPointToBaseJoint = (ConfigurableJoint)clubBaseYawAnchorPoint.GetComponent(typeof(ConfigurableJoint));
            ConfigurableJoint horzPointToBaseJoint = (ConfigurableJoint)clubBasePitchAndRollAnchorPoint.GetComponent(typeof(ConfigurableJoint));

            log.Info("Checkpoint 2");

            // One dispatcher instance from the container drives every per-frame helper created
            // below.
            IMonoBehaviourEventDispatcher dispatcher = TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>();

            // ClubControls is a component on the club object. Its dependencies are injected later
            // through setDependencies, once the managers it needs exist.
            ClubControls clubControls = (ClubControls)club.GetComponent(typeof(ClubControls));

            log.Info("Checkpoint 3");

            // Club to be used is the last club in this player's collection, all the others are ignored.
            int usedClubId = 1;
            // Example: with Clubs [1, 4], usedClubId is 4. If the manifest club 4 has MeshId 2,
            // the second mesh pair is shown with newly built materials. Any other MeshId shows the
            // first pair with its scene materials. If club 4 is not in the manifest, 4 > 1 still
            // picks the second pair, without new materials. An empty list keeps id 1 and the first
            // pair.
            bool isIronPlus3Mesh = false;
            if (rootModel.Account.Clubs.Count > 0)
            {
                usedClubId = rootModel.Account.Clubs[rootModel.Account.Clubs.Count - 1];

                // A null manifest, or a manifest with no club list, is handled like a club missing
                // from the manifest, so the choice falls back to the id comparison below.
                var usedClub = rootModel.StoreManifest != null && rootModel.StoreManifest.Clubs != null ?
                           rootModel.StoreManifest.Clubs.Find(x => x.Id == usedClubId) : null;
                if (usedClub != null)
                {
                    isIronPlus3Mesh = usedClub.MeshId == 2;

                    GameObject mesh = null;
                    GameObject handleMesh = null;
                    if (isIronPlus3Mesh)
                    {
                        mesh = clubIronPlus3Mesh;
                        handleMesh = clubHandleIronPlus3Mesh;
                    }
                    else
                    {
                        mesh = clubMesh;
                        handleMesh = clubHandleMesh;
                    }

                    // Materials are only rebuilt for the second mesh pair. The array order stick,
                    // base, rubber fills the renderer's material slots by index, so it must match
                    // the submesh order of that mesh.
                    if (isIronPlus3Mesh)
                    {
                        Renderer meshRenderer = mesh.renderer;
                        Renderer handleMeshRenderer = handleMesh.renderer;
                        handleMeshRenderer.material = this.buildMaterial(usedClub.HandleMaterial);
                        meshRenderer.materials = new Material[]
                        { 
                            this.buildMaterial(usedClub.StickMaterial),
                            this.buildMaterial(usedClub.BaseMaterial),
                            this.buildMaterial(usedClub.RubberMaterial)
                        };
                    }
                }
                else
                {
                    isIronPlus3Mesh = usedClubId > 1;
                }
            }

            log.Info("Checkpoint 4");
            // Exactly one of the two club mesh pairs ends up active, the scene's own pair when
            // isIronPlus3Mesh is false.
            clubMesh.SetActive(!isIronPlus3Mesh);
            clubHandleMesh.SetActive(!isIronPlus3Mesh);

            clubIronPlus3Mesh.SetActive(isIronPlus3Mesh);
            clubHandleIronPlus3Mesh.SetActive(isIronPlus3Mesh);

            log.Info("Checkpoint 5");

            // This collision detector and flow builder are the single instances given to nearly
            // every object built below. The flow builder takes its time from UnityTimeProvider.
            CollisionDetector collisionDetector = new CollisionDetector();
            FlowBuilder flowBuilder = new FlowBuilder(dispatcher, collisionDetector, new UnityTimeProvider());

            // Workaround: on iOS, at app launch, the hole can not be found for some reason, but is found after a while (FindGameObjectWithTag returns null)
            GameObject logicalHole = null;
            // The fallback runs only when the tagged hole is missing. The ball and its center
            // point then ignore the logical hole's collider, and the logical hole stands in as the
            // hole for everything after this. When the tagged hole is found, logicalHole stays
            // null.
            if (hole == null)
            {
                logicalHole = GameObject.FindGameObjectWithTag("logical hole");
                if (logicalHole != null)
                {
                    Physics.IgnoreCollision(ball.collider, logicalHole.collider);
                    Physics.IgnoreCollision(ballCenterPoint.collider, logicalHole.collider);
                    hole = logicalHole;
                }
            }

            log.Info("Checkpoint 5.1");

            ObstaclePath obstaclePathEngine = null;
            Vector3 destinationPoint;
            // With a hole path, each child transform becomes an area engine tracking the ball
            // center point, each starting as outside. The path object's own position becomes the
            // target used to orient the club, instead of the hole's position.
            if (holePath != null)
            {
                List<AreaIncludeExcludeEngine> includeExcludeEngines = new List<AreaIncludeExcludeEngine>();
                foreach (Transform holePathPoint in holePath.transform)
                {
                    includeExcludeEngines.Add(new AreaIncludeExcludeEngine(ballCenterPoint, holePathPoint.gameObject, collisionDetector, isObjectInitiallyInArea: false));
                }
                obstaclePathEngine = new ObstaclePath(includeExcludeEngines, flowBuilder);
                destinationPoint = holePath.transform.position;
            }
            else
            {
                destinationPoint = hole.transform.position;
            }

            log.Info("Checkpoint 6");
            // Receives every tagged track. The same processor is later given to the level
            // controller and to the ball stopper.
            LaneElevationProcessor laneElevationProcessor = new LaneElevationProcessor(tracks.ToList());

            // The ball with Id 1 is both the starting live ball and the ball restored when the dev
            // ball preference is turned off.
            BallProperties defaultBall = rootModel.AvailableBalls.Find(b => b.Id == 1);
            LiveBallProperties ballProperties = new LiveBallProperties(defaultBall);
            log.Info("Checkpoint 7");

            // This applier instance is also passed to the products view and to the quick gold
            // products view, so ball texture changes there and on the lane go through the same
            // object.
            BallTextureApplier liveBallTextureApplyer = new BallTextureApplier();
            log.Info("Checkpoint 7.1");
            // Built and not kept. It receives the live ball properties, the ball object and the
            // downloaded content manager.
            new LiveBallTextureApplier(ballProperties, ball, liveBallTextureApplyer, downloadedContentManager);

            log.Info("Checkpoint 7.2");
            // Subjects are taken from the objects' Talletra extension. The hole subject wraps
            // whichever object ended up in hole, possibly the logical hole.
            IGameObjectSubject ballSubject = ball.Talletra();
            IGameObjectSubject mainCameraSubject = mainCamera.Talletra();
            IGameObjectSubject holeSubject = hole.Talletra();
            IGameObjectSubject nearPlaneSubject = nearPlane.Talletra();
            IGameObjectSubject clubBaseOrientationAnchorPointSubject = clubBaseOrientationAnchorPoint.Talletra();
            IGameObjectSubject clubSubject = club.Talletra();
            log.Info("Checkpoint 8");

            // Stays null when the scene has no logical plateau; the rules controllers then receive
            // null.
            IGameObjectSubject logicalPlateauSubject = null;
            if (logicalPlateau != null)
            {
                logicalPlateauSubject = logicalPlateau.Talletra();
            }

            // Built and not kept. It receives the ball, its center point, the ground detector
            // collider and the dispatcher.
            new BallCenterPointMover(ball, ballCenterPoint, ballDetect, dispatcher);

            // The same ignore object goes to the touch manager and to the mouse swing controls.
            IGUITouchManagerIgnore iGUITouchManagerIgnore = new IGUITouchManagerIgnore();
            TouchManager touchManager = new TouchManager(dispatcher, iGUITouchManagerIgnore);
            MouseHelper mouseHelper = new MouseHelper(dispatcher);

            // These two objects are the ones that get collision ignoring. The same list is later
            // given to the club controls.
            List<GameObject> clubGroundCollisionIgnoringObjects = new List<GameObject>
            { 
                club, clubBase
            };

            // Objects the club must pass through: the hole, the logical hole (null when the tagged
            // hole was found), the near plane, every track and every border, plus the teeing-off
            // colliders added just below.
            List<GameObject> ignoreClubCollisionOf = new List<GameObject>()
            {
                hole,
                logicalHole,
                nearPlane
            };
            ignoreClubCollisionOf.AddRange(tracks);
            ignoreClubCollisionOf.AddRange(borders);

            log.Info("Checkpoint 9");

            // A square teeing-off area is ignored as one object. Otherwise each child collider is
            // ignored by the club, and also by the ball and its center point.
            if (rootModel.CurrentLane.IsSquareTeeingOff)
            {
                ignoreClubCollisionOf.Add(teeingOffArea);
            }
            else
            {
                foreach (Transform teeingOffCollider in teeingOffArea.transform)
                {
                    ignoreClubCollisionOf.Add(teeingOffCollider.gameObject);

                    // teeingOffCollider may define collision (e.g. inclined planes)
                    Physics.IgnoreCollision(ball.collider, teeingOffCollider.collider);
                    Physics.IgnoreCollision(ballCenterPoint.collider, teeingOffCollider.collider);
                }
            }

            log.Info("Checkpoint 10");
            // Starts false. The same observable is shared by the teeing-off manager, the level
            // controller, the tutorial view and the lane view, so a change made by one is seen by
            // all.
            ObjectObservable<bool> isTeeingOffPlacementEnabled = new ObjectObservable<bool>(false, "IsTeeingOffPlacementEnabled");
            TeeingOffManager teeingOffManager = new TeeingOffManager(pointingDevice, ball, ballCenterPoint, preferences.GamePlay, teeingOffArea, isTeeingOffPlacementEnabled, rootModel.CurrentLane);

            bool isResetLineAreaDefined = borderLine != null;
            // The same orientation is given to both the swing manager and the club controls, so
            // these two must stay in agreement.
            Vector3 clubOrientationOnReset = new Vector3(0.0f, 4.0f, 0.0f);

            // The list is turned into an array on each pass, so it must be complete before this
            // loop; anything added to it afterwards would not be ignored.
            foreach (GameObject clubGroundCollisionIgnoringObject in clubGroundCollisionIgnoringObjects)
            {
                new CollisionIgnore(clubGroundCollisionIgnoringObject, ignoreClubCollisionOf.ToArray());
            }
            
            // Touch input is used on touch devices, and in the editor when useUnityRemote is set;
            // every other case uses the mouse.
            bool isTouchDevice = platform.IsTouchDevice || (platform.IsEditor && useUnityRemote);
            log.Info("Checkpoint 11");

            UIAnim uiAnim = new UIAnim(delayedMethodInvoker, dispatcher);
            IClubSwingControls rawSwingControls;
            if (isTouchDevice)
            {
                rawSwingControls = new TouchSwingControls(dispatcher, touchManager);
            }
            else
            {
                rawSwingControls = new MouseSwingControls(dispatcher, mouseHelper, iGUITouchManagerIgnore);
            }
            IClubSwingControls clubSwingControls = rawSwingControls;
            // Only step 1 of a tutorial wraps the swing controls in an overrider. The wrapper then
            // goes to the swing manager and the camera manager, while the raw controls stay
            // reachable for the tutorial hint controller.
            bool isTutorial = rootModel.CurrentTutorial != null && rootModel.CurrentTutorial.CurrentStep == 1;
            SwingControlsOverrider swingControlsOverrider = null;
            if (isTutorial)
            {
                swingControlsOverrider = new SwingControlsOverrider(clubSwingControls);
                clubSwingControls = swingControlsOverrider;
            }

            log.Info("Checkpoint 12");
            // Two direction sources: one from the ball and the club base's right and left sides,
            // and one from the observed motion of the club base center point.
            ClubToBallDirectionVectorProvider clubToBallDirectionVectorProvider = new ClubToBallDirectionVectorProvider(ball: ball, clubBaseRightSide: rightSide, clubBaseLeftSide: leftSide);
            MovementObserver movementObserver = new MovementObserver(dispatcher);
            movementObserver.SetObservedGameObject(clubBaseCenterPoint);
            MovementBasedDirectionVectorProvider directionProvider = new MovementBasedDirectionVectorProvider(movementObserver);

            log.Info("Checkpoint 13");
            // Forward swings are judged by comparing the club's movement direction with the
            // club-to-ball direction, allowing up to 45 degrees between them. The same detector
            // instance also goes to the swing manager.
            ForwardSwingDetector yawSwingDetector = new ForwardSwingDetector(clubMovementObserver: directionProvider, clubToBallDirectionProvider: clubToBallDirectionVectorProvider, maxAngleDiff: 45.0f);
            ClubToBallDirectionBasedYawDirectionProvider yawDirectionProvider = new ClubToBallDirectionBasedYawDirectionProvider(clubToBallDirectionVectorProvider, yawSwingDetector);

            _clubPositionManager = new ClubPositionManager(club,
                                                           clubBaseOrientationAnchorPoint,
                                                           clubBasePitchAndRollAnchorPoint,
                                                           clubBaseYawAnchorPoint,
                                                           ball: ball);

            // The swing manager receives the possibly overridden swing controls, the yaw direction
            // provider, both anchor joints and the reset orientation, which must match the one
            // given to the club controls.
            _clubSwingManager = new ClubSwingManager(flowBuilder, 
                                                     clubSwingControls,
                                                     new DirectionVectorClubYawProcessor(),
                                                     yawDirectionProvider,
                                                     _clubPositionManager,
                                                     clubControls,
                                                     horzPointToBaseJoint,
                                                     vertPointToBaseJoint,
                                                     club,
                                                     clubBase,
                                                     ball,
                                                     clubBaseCenterPoint,
                                                     clubOrientationOnReset,
                                                     preferences,
                                                     yawSwingDetector);

            log.Info("Checkpoint 14");

            // Built before its camera manager, orientation manager, ball stopper and loading view
            // exist; those are supplied later through setters.
            _levelController = new LevelController(clubControls,
                                                  laneElevationProcessor,
                                                  ball,
                                                  flowBuilder,
                                                  isTeeingOffPlacementEnabled,
                                                  everyplayHelper,
                                                  delayedMethodInvoker);
            // Despite its local name, this is the take-off detector. It feeds the stroke counters,
            // the stroke number calculator, the debug speedometer and the club controls.
            BallTakeOffDetector clubHitEndDetector = new BallTakeOffDetector(dispatcher, clubToBallDirectionVectorProvider, collisionDetector, flowBuilder, levelController: _levelController, club: club, ball: ball, ClubToBallHitDistanceThreshold);

            // Methods that move ball must be added at Update end, and after previous moving methods such as controlling club.
            // This way, the ball will be properly positionned in relation to its TrackPath.
            new ClubSwingBallVerticalVelocityAdjuster(dispatcher, flowBuilder, ball, club, tracks);

            // Each area engine or point finder is only built when its scene line exists; otherwise
            // null is passed to the rules controllers.
            AreaIncludeExcludeEngine resetArea = null;
            AreaIncludeExcludeEngine repositionLineArea = null;
            LineRepoPointFinder repositionLineRepoPointFinder = null;
            if (borderLine != null)
            {
                resetArea = new AreaIncludeExcludeEngine(ballCenterPoint, borderLine, collisionDetector, isObjectInitiallyInArea: false);
            }
            if (repositionningLine != null)
            {
                repositionLineArea = new AreaIncludeExcludeEngine(ballCenterPoint, repositionningLine, collisionDetector, isObjectInitiallyInArea: false);
            }
            if (repositionningLine != null)
            {
                repositionLineRepoPointFinder = new LineRepoPointFinder(repositionningLine);
            }

            log.Info("Checkpoint 15");
            // Built like the hole path engine above, from the children of the obstacle path
            // object, and only when that object exists.
            ObstaclePath repositionningLineObstaclePathEngine = null;
            if (obstaclePath != null)
            {
                List<AreaIncludeExcludeEngine> includeExcludeEngines = new List<AreaIncludeExcludeEngine>();
                foreach (Transform path in obstaclePath.transform)
                {
                    includeExcludeEngines.Add(new AreaIncludeExcludeEngine(ballCenterPoint, path.gameObject, collisionDetector, isObjectInitiallyInArea: false));
                }
                repositionningLineObstaclePathEngine = new ObstaclePath(includeExcludeEngines, flowBuilder);
            }

            // The camera manager gets both cameras, the subjects of the orientation anchor, the
            // main camera and the ball, and the same swing controls as the swing manager.
            MainCameraManager mainCameraManager = new MainCameraManager(mainCamera,
                                                                        hittingModeCamera,
                                                                        ball,
                                                                        dispatcher,
                                                                        _levelController,
                                                                        clubControls,
                                                                        preferences.Graphics,
                                                                        flowBuilder,
                                                                        clubBaseOrientationAnchorPointSubject,
                                                                        mainCameraSubject,
                                                                        ballSubject,
                                                                        clubSwingControls,
                                                                        rootModel);

            log.Info("Checkpoint 16");
            // Touch orientation uses a sensitivity of 10 and mouse orientation a sensitivity of
            // 60. Both use an acceleration of 0.2 and a max speed of 900.
            IClubOrientationControls rawClubOrientationControls;
            float defaultSensiviy;
            if (isTouchDevice)
            {
                rawClubOrientationControls = new TouchClubOrientationControls(touchManager);
                defaultSensiviy = 10;
            }
            else
            {
                rawClubOrientationControls = new MouseOrientationControls(mouseHelper, ball, hittingModeCamera.camera);
                defaultSensiviy = 60;
            }
            float defaultAcceleration = 0.2f;

            ClubOrientationManager clubOrientationManager = new ClubOrientationManager(dispatcher,
                                                                                       rawClubOrientationControls,
                                                                                       _clubSwingManager,
                                                                                       clubControls,
                                                                                       _clubPositionManager,
                                                                                       mainCameraManager,
                                                                                       yawDirectionProvider);
            // Must follow the orientation manager's construction; the level controller cannot
            // receive it through its constructor because it is built afterwards.
            _levelController.SetClubOrientationManager(clubOrientationManager);

            // /!\ ordering matters : under iOS and unity editor + remote, the default value is overriden by defaults values from the play mode inspector, even if
            // defaultSensiviy and defaultAcceleration are set again and again in the Update function
            clubOrientationManager.Sensitivity = defaultSensiviy;
            clubOrientationManager.Acceleration = defaultAcceleration;
            clubOrientationManager.MaxSpeed = 900;

            log.Info("Checkpoint 17");
            // Every TransparencyHideableObject found in the scene is copied into a typed list for
            // the transparency manager, which also receives the hitting mode camera, the ball and
            // the club base.
            List<TransparencyHideableObject> neededItems = new List<TransparencyHideableObject>();

            UnityEngine.Object[] addedItems = UnityEngine.Object.FindObjectsOfType(typeof(TransparencyHideableObject));

            foreach (TransparencyHideableObject item in addedItems)
            {
                neededItems.Add(item);
            }

            OccludingObjectsTransparencyManager occludingObjectsTransparencyManager = new OccludingObjectsTransparencyManager(dispatcher,
                                                                                                                              hittingModeCamera,
                                                                                                                              neededItems,
                                                                                                                              new GameObject[]
                                                                                                                              {
                                                                                                                                  ball,
                                                                                                                                  clubBase
                                                                                                                              });

            // The club controls get the same reset orientation vector as the swing manager, the
            // take-off detector and every manager built above.
            clubControls.setDependencies(ball,
                                         ballCenterPoint,
                                         clubGroundCollisionIgnoringObjects,
                                         clubBaseCenterPoint,
                                         _clubSwingManager,
                                         _clubPositionManager,
                                         clubOrientationManager,
                                         occludingObjectsTransparencyManager,
                                         clubHitEndDetector,
                                         collisionDetector,
                                         flowBuilder,
                                         club,
                                         orientationOnReset: clubOrientationOnReset,
                                         delayedMethodInvoyer: delayedMethodInvoker);


            // Check if ball is on ground (and not in air) before hitting it

            log.Info("Checkpoint 18");
            // The near plane, the tagged hole (but not the logical hole, whose collisions with the
            // ball were already ignored) and every track. This list is shared by the on-ground
            // detector and the vibration preventor.
            List<GameObject> objectsNotToCollideBallWithBecauseOfOptimization = new List<GameObject>
            { 
                nearPlane
            };
            if (hole != null && hole != logicalHole)
            {
                objectsNotToCollideBallWithBecauseOfOptimization.Add(hole);
            }
            objectsNotToCollideBallWithBecauseOfOptimization.AddRange(tracks);

            BallOnGroundDetector ballOnGroundDetector = new BallOnGroundDetector(objectsNotToCollideBallWithBecauseOfOptimization, collisionDetector, ballDetect, flowBuilder, ballSubject, dispatcher);

            SlopeUnderBallCalculator slopeUnderBallCalculator = new SlopeUnderBallCalculator(ball, tracks);

            // Only the Eternit lane type builds ball drag physics. Artificial grass and any other
            // type throw NotImplementedException and abort the constructor, after the earlier
            // objects have already been built.
            switch (rootModel.CurrentLane.Type)
            {
                case LaneType.Eternit:
                    // Aerodynamic drag is zero on this lane type. Below a horizontal speed of 0.015
                    // the ball is eased to a stop, with drag ramping up to 15.
                    new BallDragPhysics(dispatcher, slopeUnderBallCalculator, ball, ballProperties.MinGroundDrag, ballProperties.MaxGroundDrag,
                                        ballProperties.MinAngularGroundDrag, ballProperties.MaxAngularGroundDrag, ballProperties.GroundDragStartThreshold,
                                        ballProperties.AngularGroundDragStartThreshold, ballProperties.SpinDrag, airDrag: 0, stopThreshold: 0.015f, stopDrag: 15, flowBuilder, ballSubject, clubControls: clubControls, ballOnGroundDetector: ballOnGroundDetector);
                    break;
                case LaneType.ArtificialGrass:
                    throw new NotImplementedException("Artificial grass lane type is not implemented");
                default:
                    throw new NotImplementedException(rootModel.CurrentLane.Type + " la type is not supported");
            }

            log.Info("Checkpoint 19");
            // The ball is stopped below a speed of 0.001. The stopper is handed to the level
            // controller rather than being kept here.
            _levelController.SetBallStopper(new BallStopper(dispatcher,
                                                           ballOnGroundDetector,
                                                           laneElevationProcessor,
                                                           slopeUnderBallCalculator,
                                                           ball,
                                                           stopSpeedThreshold: 0.001f));

            // Built and not kept. The bounce thresholds and losses are read from the live ball
            // properties, together with the borders and tracks.
            new BallBorderBounceHack(dispatcher,
                                     flowBuilder,
                                     ball,
                                     borders,
                                     tracks,
                                     ballProperties.ThresholdForSpinLossOnBounce,
                                     ballProperties.SpinLossOnBounce,
                                     ballProperties.YSpinLossOnBounce,
                                     ballProperties.BounceEnergyLoss,
                                     ballProperties.SpeedRestitutionAfterSpinLoss);

            // Built and not kept. It uses the bounce energy loss and the same ball ignore list as
            // the on-ground detector.
            new BallVibrationsPreventor(ballOnGroundDetector,
                                        flowBuilder,
                                        collisionDetector,
                                        ballProperties.BounceEnergyLoss,
                                        ball,
                                        objectsNotToCollideBallWithBecauseOfOptimization);

            // The club base center point's rough speed is measured over steps of 1 centimeter and
            // passed to the ball's audio controller.
            RoughSpeedProcessor roughSpeedProcessor = new RoughSpeedProcessor(new RoughMovementObserver(dispatcher, 1.Centimeters()));
            roughSpeedProcessor.SetObservedGameObject(clubBaseCenterPoint);
            // Assumes the ball carries a BallAudioController component.
            ball.GetComponent<BallAudioController>().Init(ballOnGroundDetector, _levelController, roughSpeedProcessor, flowBuilder, ballSubject, holeSubject, clubSubject, borders, tracks, preferences.Audio);

            log.Info("Checkpoint 20");
            // The canvas is expected to be the first child of the instantiated prefab. It is
            // renamed and activated before the lane UI prefabs are added under it.
            GameObject canvasAndCamera = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("game-ui/CanvasAndCamera"));

            GameObject uiCanvas = canvasAndCamera.transform.GetChild(0).gameObject;

            log.Info("Checkpoint 21");
            uiCanvas.name = "Canvas";
            uiCanvas.SetActive(true);

            GameObject eventSystem = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("game-ui/EventSystem"));
            eventSystem.name = "EventSystem";

            GameObject laneUI = uiCanvas.AddChildUIPrefab("game-ui/CommonLaneUI");
            CommonLaneView playerLaneView = laneUI.GetComponent<CommonLaneView>();

            // The 3D products view is the first child of its prefab. It is linked to a thumbnails
            // window on the canvas, which takes the canvas scaler, before Init is called.
            GameObject productsView3D = GameObject.Instantiate(Resources.Load<GameObject>("game-ui/ProductsView/ProductsView3DPart")) as GameObject;
            GolfMini.ProductsView productsView = productsView3D.transform.GetChild(0).GetComponent<GolfMini.ProductsView>();
            GolfMini.ProductsViewNon3D productsViewNon3D = uiCanvas.AddChildUIPrefab("game-ui/ProductsView/ThumbnailsWindow").GetComponent<GolfMini.ProductsViewNon3D>();
            productsViewNon3D.CanvasScaler = (UnityEngine.UI.CanvasScaler)uiCanvas.GetComponent(typeof(UnityEngine.UI.CanvasScaler));
            productsView.ProductsViewNon3D = productsViewNon3D;
            productsView.Init(liveBallTextureApplyer, flowBuilder, downloadedContentManager, rootModel, shopController, backButtonManager, delayedMethodInvoker);

            log.Info("Checkpoint 22");
            // These locals are filled by whichever mode branch runs, then read after the branches
            // by the dev ball callback, the stroke number calculator, the hint controller and the
            // ball in hole flow.
            LaneRulesModel laneModel = null;
            LaneRulesController rules = null;
            bool isTutorialChanged = false;
            GameObject tutorial3DCanvas = GameObject.Find("tutorial 3d canvas");
            StrokeCounter strokeCounter = null;
            FullLanesTutorialView fullLanesTutorialView = null;

            // The branches are checked in order, so a local game wins over a ladder match, a
            // training or a tutorial that is also set.
            if (rootModel.CurrentLocalGame != null)
            {
                using (log.Section("solo specific init"))
                {
                    log.Info("Checkpoint 23");
                    LocalGameLanePlay localGameLanePlay = new LocalGameLanePlay(ballProperties) { Game = rootModel.CurrentLocalGame };
                    laneModel = localGameLanePlay;

                    // As in the ladder branch, the stroke counter is created before the rules
                    // controller that receives it.
                    strokeCounter = new StrokeCounter(clubHitEndDetector, model: localGameLanePlay);

                    GameLaneRulesController gameLaneRulesController = new GameLaneRulesController(
                        _levelController,
                        strokeCounter: strokeCounter,
                        clubControls,
                        clubOrientationManager,
                        borderLineAreaEngine: resetArea,
                        repoLineAreaEngine: repositionLineArea,
                        obstaclePath: repositionningLineObstaclePathEngine,
                        lineRepoPointFinder: repositionLineRepoPointFinder,
                        swingManager: _clubSwingManager,
                        resetArea: resetAreaGameObject,
                        model: localGameLanePlay,
                        f: flowBuilder,
                        clubSubject,
                        ball: ballSubject,
                        nearPlane: nearPlaneSubject,
                        hole: holeSubject,
                        logicalPlateau: logicalPlateauSubject,
                        holePath: obstaclePathEngine,
                        holeTargetPositionForOrientingClub: destinationPoint,
                        collisionDetector: collisionDetector);
                    rules = gameLaneRulesController;

                    LocalLaneRulesController localRulesController = new LocalLaneRulesController(localGameLanePlay, gameLaneRulesController);

                    CourseRecordsController localCourseRecordsController = null;

                    EighteenHolesChallengeController eighteenHolesLaneController = null;
                    EighteenHolesChallengeView eighteenHolesChallengeView = null;
                    BaseLocalGameController laneMultiplayerSupervisor;
                    log.Info("Checkpoint 24");
                    // Solo mode runs the eighteen holes challenge, with course records, shop
                    // notifications and the course unlock views. Otherwise a hotseat controller
                    // supervises the players.
                    if (rootModel.CurrentLocalGame.IsSoloMode)
                    {
                        eighteenHolesChallengeView = uiCanvas.AddChildUIPrefab("game-ui/EighteenHolesChallengeUI").GetComponent<EighteenHolesChallengeView>();
                        localCourseRecordsController = new CourseRecordsController(apiAccessor);
                        eighteenHolesLaneController = new EighteenHolesChallengeController(rootModel, sceneSwitcher, apiAccessor, localCourseRecordsController, localLaneRulesController: localRulesController);
                        laneMultiplayerSupervisor = eighteenHolesLaneController;

                        ShopPuchaseNotifications shopPuchaseNotifications = new ShopPuchaseNotifications(shopController, rootModel, apiAccessor.Socket, preferences.FeatureSwitches, sceneSwitcher);

                        eighteenHolesChallengeView.Init(delayedMethodInvoker, eighteenHolesLaneController, _levelController, rootModel, rootModel.CurrentLocalGame, laneRules: localRulesController, gameLaneRules: gameLaneRulesController, commonLaneView: playerLaneView, laneModel: localGameLanePlay, flowBuilder, preferences.FeatureSwitches, sceneSwitcher, shopPuchaseNotifications, backButtonManager, everyplayHelper);
                        eighteenHolesChallengeView.CourseUnlockView.Init(shopController, backButtonManager);
                        eighteenHolesChallengeView.CourseUnlockView.QuickGoldCreditsPurchaseView.Init(shopController, rootModel, shopPuchaseNotifications, sceneSwitcher);
                        eighteenHolesChallengeView.CourseUnlockView.QuickGoldCreditsPurchaseView.QuickGoldCreditsProductsView.Init(liveBallTextureApplyer, flowBuilder, downloadedContentManager, rootModel, shopController, backButtonManager, delayedMethodInvoker);
                    }
                    else
                    {
                        laneMultiplayerSupervisor = new HotseatController(rootModel, sceneSwitcher);
                        // In hotseat play, the level advances once every player has finished. A
                        // flow shows an alert when a player misses the sixth stroke, and the
                        // alert's confirm action calls MoveOnAfterPlayerMissedSixthStroke.
                        localRulesController.AllPlayersAreFinished += laneMultiplayerSupervisor.GoToNextLevel;
                        flowBuilder.When(gameLaneRulesController.PlayerJustMissedTheSixthStroke).Do(() => GolfMini.Alert.Info(Language.Get("ALERT_TITLE_SIXTH_STROKE_MISSED"), Language.Get("ALERT_MSG_SIXTH_STROKE_MISSED"), gameLaneRulesController.MoveOnAfterPlayerMissedSixthStroke, null)).Execute();
                    }
                    log.Info("Checkpoint 25");
                }
            }
            else if (rootModel.CurrentLadderMatch != null)
            {
                using (log.Section("ladder match specific init"))
                {
                    log.Info("Checkpoint 26");
                    // Loads the debug UI scene additively. It is wired later by the deferred call
                    // that looks for its script.
                    Application.LoadLevelAdditive("debug-ui-include");

                    GameLanePlay gameLanePlay = new GameLanePlay(ballProperties);
                    laneModel = gameLanePlay;

                    // Must be initialized before gameLaneRulesController, which needs it to be updated BEFORE it on hole in on reaction.
                    strokeCounter = new StrokeCounter(clubHitEndDetector, model: gameLanePlay);

                    GameLaneRulesController gameLaneRulesController = new GameLaneRulesController(
                        _levelController,
                        strokeCounter: strokeCounter,
                        clubControls,
                        clubOrientationManager,
                        borderLineAreaEngine: resetArea,
                        repoLineAreaEngine: repositionLineArea,
                        obstaclePath: repositionningLineObstaclePathEngine,
                        lineRepoPointFinder: repositionLineRepoPointFinder,
                        swingManager: _clubSwingManager,
                        resetArea: resetAreaGameObject,
                        model: gameLanePlay,
                        f: flowBuilder,
                        clubSubject,
                        ball: ballSubject,
                        nearPlane: nearPlaneSubject,
                        hole: holeSubject,
                        logicalPlateau: logicalPlateauSubject,
                        holePath: obstaclePathEngine,
                        holeTargetPositionForOrientingClub: destinationPoint,
                        collisionDetector: collisionDetector);
                    rules = gameLaneRulesController;

                    // Ladder rules wrap the lane rules together with the current match controller
                    // instance from the ladder match model.
                    LadderLaneRulesController ladderLaneRulesController = new LadderLaneRulesController(laneModel: gameLanePlay, gameLaneController: gameLaneRulesController, ladderMatchController: rootModel.CurrentLadderMatch.CurrentMatchControllerInstance, f: flowBuilder);
                    GameObject ladderMatchUI = uiCanvas.AddChildUIPrefab("game-ui/SuddenDeathMatchUI");
                    log.Info("Checkpoint 27");

                    ladderMatchUI.GetComponent<SuddenDeathMatchView>().Init(ladderMatchModel: rootModel.CurrentLadderMatch, rootModel, laneModel: gameLanePlay, matchController: rootModel.CurrentLadderMatch.CurrentMatchControllerInstance, laneRulesController: gameLaneRulesController, ladderLaneRulesController: ladderLaneRulesController, levelController: _levelController, flowBuilder, delayedMethodInvoker, backButtonManager);
                    log.Info("Checkpoint 28");
                }
            }
            else if (rootModel.CurrentTraining != null)
            {
                using (log.Section("training specific init"))
                {
                    log.Info("Checkpoint 29");
                    // Training has no stroke counter, and its rules controller gets no swing
                    // manager, unlike the other modes.
                    Application.LoadLevelAdditive("training-ui");

                    TrainingLanePlay trainingLanePlay = new TrainingLanePlay(ballProperties) { Training = rootModel.CurrentTraining };
                    laneModel = trainingLanePlay;

                    TrainingLaneRulesController trainingRuleController = new TrainingLaneRulesController(
                        _levelController,
                        clubControls,
                        clubOrientationManager,
                        borderLineAreaEngine: resetArea,
                        repoLineAreaEngine: repositionLineArea,
                        obstaclePath: repositionningLineObstaclePathEngine,
                        lineRepoPointFinder: repositionLineRepoPointFinder,
                        resetArea: resetAreaGameObject,
                        trainingLaneModel: trainingLanePlay,
                        f: flowBuilder,
                        clubSubject,
                        ball: ballSubject,
                        nearPlane: nearPlaneSubject,
                        hole: holeSubject,
                        logicalPlateau: logicalPlateauSubject,
                        holePath: obstaclePathEngine,
                        holeTargetPositionForOrientingClub: destinationPoint,
                        collisionDetector: collisionDetector);
                    rules = trainingRuleController;

                    TrainingController trainingController = new TrainingController(rootModel, sceneSwitcher);
                    GameObject trainingUI = uiCanvas.AddChildUIPrefab("game-ui/TrainingUI");
                    log.Info("Checkpoint 30");
                    trainingUI.GetComponent<TrainingView>().Init(levelController: _levelController, trainingController: trainingController, laneRulesController: trainingRuleController, laneModel: trainingLanePlay, f: flowBuilder, rootModel, backButtonManager, everyplayHelper);

                    // Ball trails are only created in training and tutorial lanes.
                    new BallTrailManager(flowBuilder, clubSubject, ballSubject, levelController: _levelController, clubControls: clubControls, ball.GetComponent<TrailRenderer>());
                    log.Info("Checkpoint 31");
                }
            }
            else if (rootModel.CurrentTutorial != null)
            {
                using (log.Section("tutorial specific init"))
                {
                    log.Info("Checkpoint 32");
                    Application.LoadLevelAdditive("debug-ui-include");

                    new BallTrailManager(flowBuilder, clubSubject, ballSubject, levelController: _levelController, clubControls: clubControls, ball.GetComponent<TrailRenderer>());

                    GameObject tutorialUI = uiCanvas.AddChildUIPrefab("game-ui/TutorialUI");
                    CommonTutorialView tutorialView = tutorialUI.GetComponent<CommonTutorialView>();
                    tutorialView.Init(rootModel.CurrentTutorial, new TutorialController(rootModel, sceneSwitcher), backButtonManager);
                    // Set only in this branch. The swing hint setup further down uses it when
                    // isTutorial is true.
                    fullLanesTutorialView = tutorialUI.GetComponentInChildren<FullLanesTutorialView>();

                    log.Info("Checkpoint 33");
                    GameLanePlay gameLanePlay = new GameLanePlay(ballProperties);
                    laneModel = gameLanePlay;

                    strokeCounter = new StrokeCounter(clubHitEndDetector, model: gameLanePlay);

                    TutorialFullLaneRulesController gameLaneRulesController = new TutorialFullLaneRulesController(
                        _levelController,
                        strokeCounter: strokeCounter,
                        clubControls,
                        clubOrientationManager,
                        swingManager: _clubSwingManager,
                        borderLineAreaEngine: resetArea,
                        repoLineAreaEngine: repositionLineArea,
                        obstaclePath: repositionningLineObstaclePathEngine,
                        lineRepoPointFinder: repositionLineRepoPointFinder,
                        resetArea: resetAreaGameObject,
                        laneModel: gameLanePlay,
                        tutorialModel: rootModel.CurrentTutorial,
                        f: flowBuilder,
                        clubSubject,
                        ball: ballSubject,
                        nearPlane: nearPlaneSubject,
                        hole: holeSubject,
                        logicalPlateau: logicalPlateauSubject,
                        holePath: obstaclePathEngine,
                        holeTargetPositionForOrientingClub: destinationPoint,
                        collisionDetector: collisionDetector);
                    rules = gameLaneRulesController;

                    fullLanesTutorialView.Init(laneRules: gameLaneRulesController, levelController: _levelController, commonTutView: tutorialView, commonLaneView: playerLaneView,
                        model: gameLanePlay, rootModel.CurrentTutorial, isTeeingOffPlacementEnabled, tutorial3dCanvas: tutorial3DCanvas, delayedMethodInvoker, swingControlsOverrider);
                    log.Info("Checkpoint 34");

                    // Keeps the tutorial 3D canvas active; every other mode hides it further down.
                    isTutorialChanged = true;
                }
            }

            // Application.LoadLevelAdditive completes at the end of the frame, so the debug UI
            // script can only be found after a short delay. When it is absent, no speedometer is
            // made.
            delayedMethodInvoker.InvokeLater(() =>
            {
                log.Info("init debug ui invoke later start");
                iGUICode_debugui gui = GameObjectHelpers.GetScriptInScene<iGUICode_debugui>();
                if (gui != null)
                {
                    BallSpeedometer speedometer = new BallSpeedometer(flowBuilder, _levelController, clubHitEndDetector, ball);
                    gui.SetLevelDependencies(speedometer);
                }
                log.Info("init debug ui invoke later end");
            }, 0.001f);

            // Turning the dev ball preference on connects the live ball to the dev ball
            // preferences, and turning it off restores the default ball with Id 1. With
            // callNowIfAssigned, an assigned value is applied right away.
            preferences.GamePlay.UseDevBall.OnChange((val) =>
            {
                if (val)
                {
                    laneModel.Ball.ConnectToPreferencesDevBall(preferences.GamePlay);
                }
                else
                {
                    laneModel.Ball.UpdateTo(defaultBall);
                }
            }, callNowIfAssigned: true);

            log.Info("Checkpoint 35");

            GameObject loadingContainer;
            // Only the first lane of a ladder match, with no previous stroke counts, shows the
            // duel loading view. When the level is ready, that view is destroyed and replaced by
            // an inactive regular loading container, which is registered with the scene switcher.
            if (rootModel.CurrentLadderMatch != null && rootModel.CurrentLadderMatch.PreviousLanesStrokeCounts.Count == 0)
            {
                loadingContainer = uiCanvas.AddChildUIPrefab("game-ui/DuelLoadingView");

                DuelLoadingView loadingView = loadingContainer.GetComponent<DuelLoadingView>();
                loadingView.Init(rootModel);

                flowBuilder.When(_levelController.LevelReady).Do().Execute(() =>
                {
                    GameObject.Destroy(loadingContainer);
                    loadingContainer = uiCanvas.AddChildUIPrefab("game-ui/LoadingContainer");

                    LoadingView loadingView2 = loadingContainer.GetComponent<LoadingView>();
                    loadingView2.FadeoutAtStartup = false;
                    loadingContainer.SetActive(false);
                    sceneSwitcher.SetCurrentLoadingView(loadingView2);
                });
            }
            else
            {
                loadingContainer = uiCanvas.AddChildUIPrefab("game-ui/LoadingContainer");
            }

            LoadingView loadingViewController = loadingContainer.GetComponent<LoadingView>();
            sceneSwitcher.SetCurrentLoadingView(loadingViewController);

            // The loading view serves as the level controller's display-ready detector, so it must
            // be registered here, after the loading container has been chosen.
            _levelController.SetCyclicDependencies(mainCameraManager: mainCameraManager, displayReadyDetector: loadingViewController);

            if (tutorial3DCanvas != null && !isTutorialChanged)
            {
                tutorial3DCanvas.SetActive(false);
            }

            log.Info("Checkpoint 36");

            // Works with whichever lane model and rules controller the mode branch produced.
            StrokeNumberCalculator strokeNumberCalculator = new StrokeNumberCalculator(
                ballHitDetector: clubHitEndDetector,
                baseFlowBuilder: flowBuilder,
                model: laneModel,
                laneRulesController: rules);
            if (isTutorial)
            {
                // The hint controller gets both the raw swing controls and their overrider. The
                // hand display shows the tutorial view's hand object.
                TutorialSwingHintController tutorialSwingHintController = new TutorialSwingHintController(rawSwingControls, swingControlsOverrider, levelController: _levelController, flowBuilder, dispatcher, ballSubject, clubSubject, strokeCounter, strokeNumberCalculator);
                new SwingHintHandDisplayManager(handGO: fullLanesTutorialView.Hand, swingControlsOverrider, dispatcher, tutorialSwingHintController: tutorialSwingHintController);
            }

            // Automatic recording stops when the active rules controller reports the ball in the
            // hole.
            flowBuilder.When(rules.BallGotInHole).Do().Execute(() =>
            {
                everyplayHelper.StopAutoRecording();
            });

            // The current ball name is recorded as replay metadata now, and again each time the
            // name changes.
            ballProperties.Name.OnChange((name) => 
            {
                everyplayHelper.SetAutorecordReplayMetadata("ball", name);
            }, callNowIfAssigned: true);

            // Optimization : only load environment if not debugging physics
            if (!preferences.Physics.EnableSpeedometerTest.Value)
            {
                // The environment scene loads at the end of the frame, so disabling its
                // "Environment Design light" object is deferred until it exists.
                Application.LoadLevelAdditive("environment");
                delayedMethodInvoker.InvokeLater(() =>
                {
                    GameObject env = GameObject.Find("Environment Design light");
                    env.SetActive(false);
                }, 0.001f);
            }

            // The skybox material is loaded from resources, and fog is turned on with a density of
            // 0.03.
            RenderSettings.skybox = (Material)Resources.Load("Sunny2 Skybox");

            RenderSettings.fogDensity = 0.03f;
            RenderSettings.fog = true;

            // The lane view is initialized last among the views, once the lane model, products
            // view and canvas all exist.
            playerLaneView.Init(isTeeingOffPlacementEnabled, _levelController, laneModel, rootModel, productsView, productsViewNon3D.gameObject, uiCanvas, downloadedContentManager, dispatcher, backButtonManager);

            log.Info("Checkpoint 37");
            // The ball's physic material is read, edited and assigned back, each time the
            // bounciness changes and once at setup.
            ballProperties.Bounciness.OnChange((val) =>
            {
                PhysicMaterial mat = ball.GetComponent<Rigidbody>().collider.material;
                mat.bounciness = val;
                ball.GetComponent<Rigidbody>().collider.material = mat;
            }, callNowIfAssigned: true);

            // While the speedometer test is enabled, grip is forced to 1 for both static and
            // dynamic friction, whatever value the ball properties give.
            ballProperties.Grip.OnChange((val) =>
            {
                if (preferences.Physics.EnableSpeedometerTest.Value)
                {
                    val = 1;
                }

                PhysicMaterial mat = ball.GetComponent<Rigidbody>().collider.material;
                mat.staticFriction = val;
                mat.dynamicFriction = val;
                ball.GetComponent<Rigidbody>().collider.material = mat;
            }, callNowIfAssigned: true);

            // The physics step follows the preference, so changing it changes Time.fixedDeltaTime
            // for the whole game, not only this lane.
            preferences.Physics.PhysicsTimeStep.OnChange((val) =>
            {
                Time.fixedDeltaTime = val;
            }, callNowIfAssigned: true);

            preferences.Physics.MinPenetrationForPenalty.OnChange((val) =>
            {
                Physics.minPenetrationForPenalty = val;
            }, callNowIfAssigned: true);

            log.Info("Checkpoint 38 (end)");
        }
    }

    /// <summary>
    /// GameObject.Find only returns active objects. A required name that is missing or inactive
    /// throws; an optional one returns null.
    /// </summary>
    private static GameObject getGameObject(string name, bool assertNotNull = true)
    {
        GameObject container = GameObject.Find(name);
        if (assertNotNull && container == null)
        {
            throw new Exception(String.Format("GameObject with name \"" + name + "\" is missing from scene."));
        }
        return container;
    }

    /// <summary>
    /// Clones the material loaded from the resource path and sets its main color. Specular settings
    /// are written only when Shininess is above zero; otherwise the loaded material's own values
    /// stay.
    /// </summary>
    private Material buildMaterial(MaterialProperties materialProperties)
    {
        Material material = new Material(Resources.Load<Material>(materialProperties.ResourcePath));
        material.color = materialProperties.MainColor.ToUnityColor();

        if (materialProperties.Shininess > 0)
        {
            material.SetFloat("_Shininess", materialProperties.Shininess);
            material.SetColor("_SpecColor", materialProperties.SpecularColor.ToUnityColor());
        }

        return material;
    }
}
