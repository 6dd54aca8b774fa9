/*
 * Builds the game's settings tree: nine preference groups, each a set of GMPreference values keyed
 * by a storage string. As each GMPreference is constructed, it registers itself in the owning
 * Preferences.List, loads any stored value through ObscuredPrefsExt, and publishes that value
 * through an observable manager so listeners see changes. Setting Value persists it to
 * ObscuredPrefs. ResetToDefault deletes the stored key, so the item falls back to its default and
 * follows later default changes again.
 */
using Talletra;
using Talletra.Logging;
using CodeStage.AntiCheat.ObscuredTypes;
using GolfMini.SDK;
using System.Collections.Generic;
using UnityEngine;

namespace GolfMini
{
    public class Preferences
    {
        public Preferences(IPlatform platform)
        {
            // List must exist before any group is built, because each GMPreference constructor
            // adds itself to it; creating it later would fail on the first preference.
            List = new List<IGMPreference>();

            // The order of group construction fixes the order of entries in List, and so the order
            // in which ResetToDefault visits them.
            Graphics = new GraphicsPreferences(this);
            GamePlay = new GamePlayPreferences(this, platform);
            Physics = new PhysicsPreferences(this);
            Logging = new LoggingPreferences(this);
            Netcode = new NetcodePreferences(this);
            UI = new UIPreferences(this);
            Account = new AccountPreferences(this);
            Audio = new AudioPreferences(this);
            FeatureSwitches = new FeatureSwitches(this);

            // fix old prefs which were always saved to disk, even when not set by the user
            if (ObscuredPrefs.GetInt("PrefWasFixed", 0) < 2)
            {
                Logger.Current.Info("PrefFix: Preferences will be reset to default because there was a bug previously that made all prefs saved to disk even when they weren't set by the user");
                // Runs only after all groups exist, so every preference is already in List and
                // gets reset.
                ResetToDefault();
                ObscuredPrefs.SetInt("PrefWasFixed", 2);
            }
        }

        public GraphicsPreferences Graphics { get; private set; }
        public GamePlayPreferences GamePlay { get; private set; }
        public PhysicsPreferences Physics { get;  private set; }
        public LoggingPreferences Logging { get;  private set; }
        public NetcodePreferences Netcode { get; private set; }
        public UIPreferences UI { get; private set; }
        public AccountPreferences Account { get; private set; }
        public AudioPreferences Audio { get; private set; }
        public FeatureSwitches FeatureSwitches { get; private set; }

        public List<IGMPreference> List { get; private set; }

        /// <summary>
        /// Resets each registered preference in registration order; a reset removes the stored key
        /// as well as restoring the default value.
        /// </summary>
        public void ResetToDefault()
        {
            foreach (IGMPreference preference in List)
            {
                preference.ResetToDefault();
            }
        }
    }

    public class UIPreferences
    {
        public UIPreferences(Preferences preferences)
        {
            // The default language is whatever Language.CurrentLanguage() reports when Preferences
            // is built, stored in its string form.
            CurrentLanguage = new GMPreference<string>("CurrentLanguage", Language.CurrentLanguage().ToString(), preferences);
            ShowFPS = new GMPreference<bool>("ShowFPS", false, preferences);
        }

        public GMPreference<string> CurrentLanguage { get; private set; }

        public GMPreference<bool> ShowFPS { get; private set; }
    }

    public class AccountPreferences
    {
        public AccountPreferences(Preferences preferences)
        {
            DisableAutologin = new GMPreference<bool>("DisableAutologin", false, preferences);
            TokenLogin = new GMPreference<bool>("TokenLogin", true, preferences);
        }

        public GMPreference<bool> DisableAutologin { get; private set; }

        public GMPreference<bool> TokenLogin { get; private set; }
    }

    public class LoggingPreferences
    {
        public LoggingPreferences(Preferences preferences)
        {
            // Stored under the key IGUILogRepo although the property is InMemoryLogRepo. The key
            // string, not the property name, decides which saved value loads, so changing a key
            // abandons any value saved under the old one.
            InMemoryLogRepo = new GMPreference<bool>("IGUILogRepo", true, preferences);
            DiskLogRepo = new GMPreference<bool>("DiskLogRepo", false, preferences);
            FlowTriggersLog = new GMPreference<bool>("FlowTriggersLog", true, preferences);
            FlowLogSections = new GMPreference<bool>("FlowLogSections", false, preferences);

        }

        public GMPreference<bool> InMemoryLogRepo { get; private set; }
        public GMPreference<bool> DiskLogRepo { get; private set; }
        public GMPreference<bool> FlowTriggersLog { get; private set; }
        public GMPreference<bool> FlowLogSections { get; private set; }

    }

    public class GamePlayPreferences
    {

        public GamePlayPreferences(Preferences preferences, IPlatform platform)
        {
            // The global:: prefix is needed because, inside this class, the name
            // SwingControlsRelativeMode refers to the property declared below, which hides the
            // enum type.
            SwingControlsRelativeMode = new GMPreference<SwingControlsRelativeMode>("SwingControlsRelativeMode", global::GolfMini.SwingControlsRelativeMode.Screen, preferences);
            SwingResponsiveness_Lerp = new GMPreference<float>("SwingResponsiveness_Lerp", 15f, preferences);
            // Touch devices default to a swing speed of 1.31 and other devices to 1.5; this
            // default is fixed when the group is built.
            SwingSpeed = new GMPreference<float>("SwingSpeed", platform.IsTouchDevice ? 1.31f : 1.5f, preferences);
            MaxSwingDistance = new GMPreference<float>("MaxSwingDistance", 0.35f, preferences);
            MinSwingSpeed = new GMPreference<float>("MinSwingSpeed", 0.3f, preferences);
            MaxSwingSpeed = new GMPreference<float>("MaxSwingSpeed", 40f, preferences);
            DynamicSwingSpeedLimiter = new GMPreference<bool>("DynamicSwingSpeedLimiter", true, preferences);
            SwingLateralSensitivityRatio = new GMPreference<float>("SwingLateralSensitivityRatio", 0.45f, preferences);
            UseDevBall = new GMPreference<bool>("UseDevBall", false, preferences);
            ThresholdForSpinLossOnBounce = new GMPreference<float>("ThresholdForSpinLossOnBounce", 3f, preferences);
            SpinLossOnBounce = new GMPreference<float>("SpinLossOnBounce", 0f, preferences);
            YSpinLossOnBounce = new GMPreference<float>("YSpinLossOnBounce", 0f, preferences);
            SpeedRestitutionAfterSpinLoss = new GMPreference<float>("SpeedRestitutionAfterSpinLoss", 0f, preferences);
            BallGrip = new GMPreference<float>("BallGrip", 0.45f, preferences);
            BallBounciness = new GMPreference<float>("BallBounciness", 0.6f, preferences);
            BallBounceEnergyLoss = new GMPreference<float>("BallBounceEnergyLoss", 0f, preferences);
            BallSpinDrag = new GMPreference<float>("BallSpinDrag", 0f, preferences);
            TeeingOffPlacementSpeed = new GMPreference<float>("TeeingOffPlacementSpeed", 1.8f, preferences);
            // Each ground-drag setting is a threshold plus a min and a max. The defaults are 2.5 /
            // 0.05 / 0.4 for linear drag and 0.5 / 0.1 / 0.9 for angular drag.
            GroundDragStartThreshold = new GMPreference<float>("GroundDragStartThreshold", 2.5f, preferences);
            MinGroundDrag = new GMPreference<float>("MinGroundDrag", 0.05f, preferences);
            MaxGroundDrag = new GMPreference<float>("MaxGroundDrag", 0.4f, preferences);
            AngularGroundDragStartThreshold = new GMPreference<float>("AngularGroundDragStartThreshold", 0.5f, preferences);
            MinAngularGroundDrag = new GMPreference<float>("MinAngularGroundDrag", 0.1f, preferences);
            MaxAngularGroundDrag = new GMPreference<float>("MaxAngularGroundDrag", 0.9f, preferences);
        }

        public GMPreference<SwingControlsRelativeMode> SwingControlsRelativeMode { get; private set; }
        public GMPreference<float> SwingResponsiveness_Lerp { get; private set; }
        public GMPreference<float> SwingSpeed { get; private set; }
        public GMPreference<float> MaxSwingDistance { get; private set; }
        public GMPreference<float> MinSwingSpeed { get; private set; }
        public GMPreference<float> MaxSwingSpeed { get; private set; }
        public GMPreference<bool> DynamicSwingSpeedLimiter { get; private set; }
        public GMPreference<float> SwingLateralSensitivityRatio { get; private set; }
        public GMPreference<bool> UseDevBall { get; private set; }
        public GMPreference<float> ThresholdForSpinLossOnBounce { get; private set; }
        public GMPreference<float> SpinLossOnBounce { get; private set; }
        public GMPreference<float> YSpinLossOnBounce { get; private set; }
        public GMPreference<float> SpeedRestitutionAfterSpinLoss { get; private set; }
        public GMPreference<float> BallGrip { get; private set; }
        public GMPreference<float> BallBounciness { get; private set; }
        public GMPreference<float> BallBounceEnergyLoss { get; private set; }
        public GMPreference<float> BallSpinDrag { get; private set; }
        public GMPreference<float> MinGroundDrag { get; private set; }
        public GMPreference<float> MaxGroundDrag { get; private set; }
        public GMPreference<float> MinAngularGroundDrag { get; private set; }
        public GMPreference<float> MaxAngularGroundDrag { get; private set; }
        public GMPreference<float> GroundDragStartThreshold { get; private set; }
        public GMPreference<float> AngularGroundDragStartThreshold { get; private set; }
        public GMPreference<float> TeeingOffPlacementSpeed { get; private set; }
    }

    public class PhysicsPreferences
    {

        public PhysicsPreferences(Preferences preferences)
        {
            PhysicsTimeStep = new GMPreference<float>("PhysicsTimeStep", 0.002f, preferences);
            MinPenetrationForPenalty = new GMPreference<float>("MinPenetrationForPenalty", 0.0001f, preferences);
            EnableSpeedometerTest = new GMPreference<bool>("EnableSpeedometerTest", false, preferences);
        }

        public GMPreference<float> PhysicsTimeStep { get; private set; }
        public GMPreference<float> MinPenetrationForPenalty { get; private set; }
        public GMPreference<bool> EnableSpeedometerTest { get; private set; }
    }

    public class GraphicsPreferences
    {
        public GraphicsPreferences(Preferences preferences)
        {
            // The default quality is the level Unity reports at construction, so a device keeps
            // its startup quality until the user stores another level.
            QualityLevel = new GMPreference<int>("QualityLevel", UnityEngine.QualitySettings.GetQualityLevel(), preferences);
            CameraFOV = new GMPreference<float>("CameraFOV", 60, preferences);
            CameraDistance = new GMPreference<float>("CameraDistance", 1.1f, preferences);
            CameraHeight = new GMPreference<float>("CameraHeight", 0.868f, preferences);
            LookUp = new GMPreference<float>("LookUp", 70.2f, preferences);
        }

        public GMPreference<int> QualityLevel { get; private set; }
        public GMPreference<float> CameraFOV { get; private set; }
        public GMPreference<float> CameraHeight { get; private set; }
        public GMPreference<float> CameraDistance { get; private set; }
        public GMPreference<float> LookUp { get; private set; }
    }

    public class NetcodePreferences
    {
        public NetcodePreferences(Preferences preferences)
        {
            WebSocket = new GMPreference<bool>("WebSocket", true, preferences);
            ServerEndpoint = new GMPreference<EServerEndpoint>("ServerEndpoint", EServerEndpoint.Prod, preferences);
            CustomEndpoint = new GMPreference<string>("CustomEndpoint", "api.service.example:443", preferences);
        }

        public GMPreference<bool> WebSocket { get; private set; }
        public GMPreference<EServerEndpoint> ServerEndpoint { get; private set; }
        public GMPreference<string> CustomEndpoint { get; private set; }
    }

    public class AudioPreferences
    {
        public AudioPreferences(Preferences preferences)
        {
            SFXVolume = new GMPreference<float>("SFXVolume", 1.65f, preferences);
        }

        public GMPreference<float> SFXVolume { get; private set; }
    }

    public class FeatureSwitches
    {
        public FeatureSwitches(Preferences preferences)
        {
            // Both feature switches read as off until a value is stored for them.
            Shop = new GMPreference<bool>("Shop", false, preferences);
            News = new GMPreference<bool>("News", false, preferences);
        }

        public GMPreference<bool> Shop { get; private set; }
        public GMPreference<bool> News { get; private set; }
    }

    /// <summary>
    /// Represents one persisted, observable setting. Its live value sits in the observable manager,
    /// ObscuredPrefs holds it only after an explicit set, and the key doubles as the object's name.
    /// </summary>
    public class GMPreference<T> : INamedObject, IObservable<T>, IBaseObservable, IGMPreference
    {
        private string _key;
        private Talletra.ObservableManager<T> _observableManager;
        private T _defaultValue;

        public GMPreference(string key, T defaultValue, Preferences preferences)
        {
            // Because each preference registers itself, every GMPreference built with this
            // Preferences takes part in ResetToDefault; building one twice with the same key puts
            // it in List twice.
            preferences.List.Add(this);

            _key = key;
            _observableManager = new Talletra.ObservableManager<T>(this);
            // defaultValue is passed as the fallback for the lookup, and the loaded result, not
            // necessarily the default, seeds the observable manager.
            T value = ObscuredPrefsExt.Get<T>(key, defaultValue);
            _observableManager.UpdateValue(value);

            _defaultValue = defaultValue;
        }

       /// <summary>
       /// These explicit interface implementations expose the manager only through
       /// IObservable&lt;T&gt; and IBaseObservable, and the key only through INamedObject.GetName.
       /// </summary>
       IObservableManager<T> IObservable<T>.GetObservableManager()
        {
            return _observableManager;
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _observableManager;
        }

        string INamedObject.GetName()
        {
            return _key;
        }

        /// <summary>
        /// Changing the default updates the live value only when no stored key exists, so a
        /// user-set value keeps winning. After ResetToDefault removes the key, new defaults flow
        /// through again.
        /// </summary>
        public T DefaultValue
        {
            get
            {
                return _defaultValue;
            }

            set
            {
                _defaultValue = value;
                if (!ObscuredPrefs.HasKey(_key))
                {
                    _observableManager.UpdateValue(value);
                }
            }
        }

        public T Value
        {
            get
            {
                return _observableManager.GetValue();
            }

            set
            {
                // The value is written to ObscuredPrefs only when UpdateValue returns true. Once
                // it is written the key exists, and later DefaultValue changes no longer affect
                // this preference, even if the stored value equals the default.
                if (_observableManager.UpdateValue(value))
                {
                    ObscuredPrefsExt.Set(_key, value);
                }
            }
        }

        public void ResetToDefault()
        {
            // Deletes the stored key before republishing the default, so the next session also
            // loads the default and DefaultValue changes apply again.
            if (ObscuredPrefs.HasKey(_key))
            {
                ObscuredPrefs.DeleteKey(_key);
            }
            _observableManager.UpdateValue(_defaultValue);
        }
    }
}
