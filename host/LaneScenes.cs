using GolfMini;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static GolfMini.Host.SceneKit;

namespace GolfMini.Host
{
    /// <summary>
    /// The lane scenes and the prefabs the lanes load. One plain lane serves every lane name: a flat
    /// track towards -x, a tagged hole 2.5 m from the tee, a border line over the track past the tee
    /// (a ball stopped past it is played where it lies), the near plane under it all, the square tee
    /// (with one child collider for the lanes with a non-square tee), and the named ball, club and
    /// camera objects (gaps/scenes.md §1.4, §5.2). The "loop" scene lays it 5.2 m along +x.
    /// </summary>
    public static class LaneScenes
    {
        /// <summary>Ball radius; the ball rests at (0, R, 0) on the track top (y 0).</summary>
        public const float R = 0.0214f;

        /// <summary>Centre of the cup.</summary>
        public static readonly Vector3 HolePosition = new Vector3(-2.5f, 0, 0);

        /// <summary>Distance of the club base from the ball centre at rest (club reset band 0.0762–0.0774).</summary>
        public const float ClubBaseDistance = 0.0768f;

        /// <summary>Where the "loop" scene lays the plain lane (the tee's centre); every other lane lies at the origin.</summary>
        public static readonly Vector3 LoopOrigin = new Vector3(5.2f, 0, 0);

        /// <summary>The lane names of the four courses (MainConfiguration.initCourses), the tutorial's third step, the speedometer lane.</summary>
        private static readonly string[] _laneNames =
        {
            "pyramids", "lightning", "window", "volcano", "pipe", "middle hill", "labyrinthe", "double waves",
            "double wedges", "sticks", "flat loop", "angle", "passages", "net", "truncated cones", "straight", "kidney",
            "bridge", "pyramids france", "rhombus france", "window france", "double wedges france", "labyrinthe france",
            "bridge france", "double waves france", "middle hill france", "angle france", "flat loop france", "pipe france",
            "sticks france", "kidney france", "straight france", "net france", "lightning france", "volcano france",
            "passages france", "pyramids portugal", "kidney portugal", "sticks portugal", "labyrinthe portugal",
            "angle portugal", "truncated cones portugal", "pipe portugal", "double wedges portugal", "passages portugal",
            "net portugal", "loop portugal", "wedge window portugal", "flat loop portugal", "bridge portugal",
            "target hill portugal", "double waves portugal", "lightning portugal", "middle hill portugal",
            "pyramids netherlands", "plateau netherlands", "middle hill netherlands", "bridge netherlands",
            "rhombus netherlands", "flat loop netherlands", "angle netherlands", "lightning netherlands",
            "diablo netherlands", "truncated cones netherlands", "pipe netherlands", "kidney netherlands",
            "loop netherlands", "passages netherlands", "net netherlands", "straight netherlands",
            "double wedges netherlands", "labyrinthe netherlands",
            "straight-long",
        };

        public static void Register()
        {
            foreach (var lane in _laneNames)
                Player.RegisterScene(lane, () => buildLane(Vector3.zero));
            // The tutorial's tee-off step waits for the ball in front of the loop, at x 5.175–5.24 (TutorialFullLaneRulesController).
            Player.RegisterScene("loop", () => buildLane(LoopOrigin));

            Resources.RegisterPrefab("game-ui/CanvasAndCamera", canvasAndCamera);
            Resources.RegisterPrefab("game-ui/EventSystem", () => new GameObject("EventSystem"));
            Resources.RegisterPrefab("game-ui/CommonLaneUI", commonLaneUI);
            Resources.RegisterPrefab("game-ui/ProductsView/ProductsView3DPart", productsView3D);
            Resources.RegisterPrefab("game-ui/ProductsView/ThumbnailsWindow", () => Fill(Ui<ProductsViewNon3D>("ThumbnailsWindow", null)).gameObject);
            Resources.RegisterPrefab("game-ui/TrainingUI", () => Fill(Ui<TrainingView>("TrainingUI", null)).gameObject);
            Resources.RegisterPrefab("game-ui/EighteenHolesChallengeUI", eighteenHolesUI);
            Resources.RegisterPrefab("game-ui/SuddenDeathMatchUI", suddenDeathUI);
            Resources.RegisterPrefab("game-ui/TutorialUI", tutorialUI);
            Resources.RegisterPrefab("game-ui/DuelLoadingView", duelLoadingView);
        }

        private static GameObject box(string name, Vector3 min, Vector3 max, Transform parent = null, bool trigger = false)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = (min + max) * 0.5f;
            var c = go.AddComponent<BoxCollider>();
            c.size = max - min;
            c.isTrigger = trigger;
            return go;
        }

        private static GameObject sphere(string name, Vector3 position, float radius, bool trigger)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            var c = go.AddComponent<SphereCollider>();
            c.radius = radius;
            c.isTrigger = trigger;
            return go;
        }

        private static GameObject point(string name, Transform parent, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            return go;
        }

        private static void buildLane(Vector3 o)
        {
            Scenes.mainConfiguration();

            box("track", o + new Vector3(-3, -0.1f, -0.5f), o + new Vector3(0.5f, 0, 0.5f)).tag = "track";
            var h = o + HolePosition;
            var hole = box("hole", new Vector3(h.x - 0.054f, -0.1f, h.z - 0.054f), new Vector3(h.x + 0.054f, 2 * R, h.z + 0.054f), null, true);
            hole.tag = "hole";
            box("near plane", o + new Vector3(-3.5f, -0.2f, -1), o + new Vector3(1, -0.1f, 1));
            var tee = box("teeing off area", o + new Vector3(-0.2f, 0, -0.2f), o + new Vector3(0.2f, 0.05f, 0.2f), null, true);
            box("teeing off collider", o + new Vector3(-0.2f, 0, -0.2f), o + new Vector3(0.2f, 0.05f, 0.2f), tee.transform, true);
            var border = new GameObject("border line");
            box("border line area", o + new Vector3(-2.9f, -0.05f, -0.45f), o + new Vector3(-0.25f, 0.1f, 0.45f), border.transform, true);
            new GameObject("tutorial 3d canvas", typeof(RectTransform), typeof(Canvas));

            // The ball; its centre point and ground detector follow it (kinematic bodies, so their triggers report).
            var ball = sphere("ball", o + new Vector3(0, R, 0), R, false);
            ball.AddComponent<Rigidbody>();
            ball.AddComponent<MeshRenderer>();
            ball.AddComponent<AudioSource>();
            ball.AddComponent<TrailRenderer>();
            foreach (var name in new[] { "roll audio source", "putt audio source", "track collision audio source", "border collision audio source" })
                point(name, ball.transform, ball.transform.position).AddComponent<AudioSource>();
            ball.AddComponent<BallAudioController>();
            hole.AddComponent<Cup>().Ball = ball.GetComponent<Rigidbody>();
            var center = sphere("ball center point", ball.transform.position, 0.002f, true);
            center.AddComponent<Rigidbody>().isKinematic = true;
            var detector = sphere("ball ground detector collider", ball.transform.position, R + 0.002f, true);
            detector.AddComponent<Rigidbody>().isKinematic = true;

            // The anchors above the ball; the club hangs from the orientation anchor (its fixed joint
            // carries the club), so turning the anchor turns the club around the ball.
            var anchor = o + new Vector3(0, 0.5f, 0);
            var orientation = new GameObject("orientation anchor point");
            orientation.transform.position = anchor;
            orientation.AddComponent<FixedJoint>();
            point("pitch and roll anchor point", null, anchor).AddComponent<ConfigurableJoint>();
            point("yaw anchor point", null, anchor).AddComponent<ConfigurableJoint>();
            var club = point("club", orientation.transform, anchor);
            club.AddComponent<Rigidbody>().isKinematic = true;
            var shaft = club.AddComponent<BoxCollider>();
            shaft.center = new Vector3(ClubBaseDistance, -0.25f, 0);
            shaft.size = new Vector3(0.01f, 0.4f, 0.01f);
            foreach (var name in new[] { "club mesh", "club handle mesh", "club 2 mesh", "club 2 handle mesh" })
                point(name, club.transform, anchor).AddComponent<MeshRenderer>();
            var clubBase = o + new Vector3(ClubBaseDistance, R, 0);
            var baseGo = point("club base", club.transform, clubBase);
            baseGo.AddComponent<BoxCollider>().size = new Vector3(0.02f, 0.02f, 0.06f);
            point("club base center point", baseGo.transform, clubBase);
            point("club base right side", baseGo.transform, clubBase + new Vector3(0, 0, 0.03f));
            point("club base left side", baseGo.transform, clubBase + new Vector3(0, 0, -0.03f));
            club.AddComponent<ClubControls>();

            var camera = new GameObject("main camera", typeof(Camera));
            camera.transform.position = o + new Vector3(1.5f, 1.2f, 0);
            camera.transform.LookAt(o);
        }

        private static GameObject canvasAndCamera()
        {
            var root = new GameObject("CanvasAndCamera");
            Scenes.mainCanvas(root.transform).gameObject.SetActive(false);
            new GameObject("UICamera", typeof(Camera)).transform.SetParent(root.transform, false);
            return root;
        }

        private static GameObject commonLaneUI()
        {
            var view = Ui<CommonLaneView>("CommonLaneUI", null);
            view.TeeingOffButton = Ui<Button>("TeeingOffButton", view.transform);
            view.TeeingOffButton.gameObject.AddComponent<Image>();
            view.SelectedButtonColor = Color.green;
            return Fill(view).gameObject;
        }

        /// <summary>The 18-holes UI: value texts two levels under their row, a locked-course image with two children, no StartupView.</summary>
        private static GameObject eighteenHolesUI()
        {
            var view = Ui<EighteenHolesChallengeView>("EighteenHolesChallengeUI", null);
            foreach (var row in new[] { "RegistrationFee", "ScoreReward", "WorldRecordReward", "Total" })
            {
                var r = Ui(row + "Row", view.transform);
                typeof(EighteenHolesChallengeView).GetField(row + "ValueText").SetValue(view, Ui<Text>("Value", Ui("Frame", r.transform).transform));
            }
            view.LockedCourseImageGO = Ui("LockedCourseImageGO", view.transform);
            Ui("Lock", view.LockedCourseImageGO.transform, typeof(Image));
            Ui("UnlockButton", view.LockedCourseImageGO.transform, typeof(Button));
            view.CourseButtonGO = Ui("CourseButtonGO", view.transform, typeof(Button));
            view.NextCourseButtonGO = Ui("NextCourseButtonGO", view.transform, typeof(Button));
            view.TryAgainButtonGO = Ui("TryAgainButtonGO", view.transform, typeof(Button));
            view.CourseUnlockView = Ui<CourseUnlockView>("CourseUnlockView", view.transform);
            view.CourseUnlockView.QuickGoldCreditsPurchaseView = Fill(Ui<QuickGoldCreditsPurchaseView>("QuickGoldCreditsPurchaseView", view.CourseUnlockView.transform));
            view.CourseUnlockView.Message = Ui<Text>("Message", view.CourseUnlockView.transform);
            view.CourseUnlockView.UnlockPriceLabel = Ui<Text>("UnlockPriceLabel", view.CourseUnlockView.transform);
            return Fill(view).gameObject;
        }

        /// <summary>The duel UI: its 16 texts each two levels under a row of their own.</summary>
        private static GameObject suddenDeathUI()
        {
            var view = Ui<SuddenDeathMatchView>("SuddenDeathMatchUI", null);
            foreach (var f in typeof(SuddenDeathMatchView).GetFields())
                if (f.FieldType == typeof(Text))
                    f.SetValue(view, Ui<Text>(f.Name, Ui("Frame", Ui(f.Name + "Row", view.transform).transform).transform));
            return Fill(view).gameObject;
        }

        /// <summary>The tutorial UI: message containers with a Text (child 0) and an OK button (child 1), the full-lanes view below.</summary>
        private static GameObject tutorialUI()
        {
            var view = Ui<CommonTutorialView>("TutorialUI", null);
            view.TopTutorialMessageContainer = Ui("TopTutorialMessageContainer", view.transform);
            view.BottomTutorialMessageContainer = Ui("BottomTutorialMessageContainer", view.transform);
            foreach (var box in new[] { view.TopTutorialMessageContainer, view.BottomTutorialMessageContainer })
            {
                Ui("Message", box.transform, typeof(Text));
                Ui("OkButton", box.transform, typeof(Button));
            }
            Fill(Ui<FullLanesTutorialView>("FullLanesTutorialView", view.transform));
            return Fill(view).gameObject;
        }

        /// <summary>The duel's loading view: the two player cards and a loading view that fades out once the lane is ready.</summary>
        private static GameObject duelLoadingView()
        {
            var go = Ui("DuelLoadingView", null);
            Fill(go.AddComponent<DuelLoadingView>());
            return Scenes.AddLoadingView(go).gameObject;
        }

        private static GameObject productsView3D()
        {
            var root = new GameObject("ProductsView3DPart");
            var view = Ui<ProductsView>("ProductsView", root.transform);
            view.ProductsViewNon3D = null;
            Fill(view);
            return root;
        }
    }

    /// <summary>
    /// The cup, in place of gravity: a ball slower than the bounce-off speed whose centre comes
    /// within the hole's bounds drops in (loses most of its speed) and comes to rest at the cup's
    /// centre a moment later; a faster one rolls over.
    /// </summary>
    public class Cup : MonoBehaviour
    {
        public const float DropSpeed = 0.8f;
        public Rigidbody Ball;
        private float _droppedAt = -1;

        private void FixedUpdate()
        {
            Bounds b = GetComponent<Collider>().bounds;
            Vector3 p = Ball.transform.position;
            if (!b.Contains(p)) { _droppedAt = -1; return; }
            if (_droppedAt < 0)
            {
                if (Ball.velocity == Vector3.zero || Ball.velocity.magnitude >= DropSpeed) return;
                _droppedAt = Time.time;
                Ball.velocity *= 0.1f;
            }
            else if (Time.time - _droppedAt >= 0.05f && Ball.velocity != Vector3.zero)
            {
                Ball.velocity = Vector3.zero;
                Ball.angularVelocity = Vector3.zero;
                Ball.transform.position = new Vector3(b.center.x, p.y, b.center.z);
            }
        }
    }
}
