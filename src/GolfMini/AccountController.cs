/*
 * Manages the player's account session on top of the shared RootModel account and obscured prefs.
 * The constructor first restores cached account data from prefs. It then starts a social login if
 * a platform user id is stored, or a token register or login if prefs ask for token login;
 * otherwise, with autologin disabled, it retries stored email credentials after each handshake.
 * Every successful path resets the account model from server data before raising
 * OnUserWasLoggedIn. Refused authentication or Logout clears the name and stored credentials and
 * raises OnUserLoggedOut. Persistent account changes are written back to prefs through a static
 * Account event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Newtonsoft.Json;
using Extensions;
using Talletra.Net;



namespace GolfMini
{
public class AccountController
{
	APIAccessor _api;

	GolfMini.Model.RootModel _rootModel;

	Talletra.Logging.ILogger _log;

	bool _isAutologinEnabled;

	APISocket.APISocketMessageReceiver _persistentReceiver;

	/// <summary>
	/// Set when a platform user id is found in prefs or after a successful social authentication;
	/// StartMenuLoaded only auto-logs in when it is true.
	/// </summary>
	bool _socialLoginAlreadyHappenedOnThisDevice;
	/// <summary>
	/// Makes the auto-login in StartMenuLoaded run on its first call only.
	/// </summary>
	bool _alreadyPerformedStartupAutologin;

	/// <summary>
	/// Pref keys; the email credentials use the literal "UserCredentials" key elsewhere in this
	/// class.
	/// </summary>
	string _userBallsPrefKey = "UserBalls";
	string _persistedUserDataPKey = "PersistedUserData";
	string _existingSocialIdPrefKey = "ExistingSocialId";

	public Talletra.SceneEvent OnUserWasLoggedIn = new Talletra.SceneEvent (true);
	public Talletra.SceneEvent OnUserLoggedOut = new Talletra.SceneEvent(true);

	/// <summary>
	/// Static so PlayGamesPlatform.Activate runs at most once per process, even across several
	/// controller instances.
	/// </summary>
	static bool _playGamePlatformActivated;

	static Action agp;

	public AccountController (APIAccessor apiAccessor, GolfMini.Model.RootModel rootModel, AccountPreferences prefs)
	{
		_api = apiAccessor;
		_rootModel = rootModel;

		_log = Talletra.Logging.Logger.Current;

		_api.OnAuthenticationRefused += Api_OnAuthenticationRefused;

		_api.Socket.OnSuccessfulAutoLoginOrTokenLogin += Socket_OnSuccessfulAutoLoginOrTokenLogin;

		_isAutologinEnabled = false;

		// Runs before the login branches below, so the token check reads the account model after
		// cached data has been applied to it.
		loadPersistedUserData ();

		_isAutologinEnabled = true;
		if (prefs.DisableAutologin.Value) {
			_isAutologinEnabled = false;
		}


		// A stored social id takes precedence over token login; getPlatformLoginType never returns
		// null, so .Value cannot throw here.
		if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey(_existingSocialIdPrefKey)) {
			_socialLoginAlreadyHappenedOnThisDevice = true;
			_log.Info ("A user has already been logged in with social on this device");
			if (_isAutologinEnabled) {
				_api.Socket.LoginWithSocial(getPlatformLoginType().Value, CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString(_existingSocialIdPrefKey));
			}

		}else if (prefs.TokenLogin.Value) {
			// login with token

			if (string.IsNullOrEmpty (_rootModel.Account.Token)) {
				_api.Socket.RegisterWithToken();
			} else {
				_api.Socket.LoginWithToken(_rootModel.Account.Token);
			}
		}

		// The lambda fires on every later handshake too, but tryLoginFromPersistedCredentials does
		// nothing once the account is logged in.
		if (!_isAutologinEnabled) {
			_api.OnSuccessfulHandshake += () => tryLoginFromPersistedCredentials();
		}

		// ChangeDisplayName only sends the request, so the model's display name changes only when
		// a DisplayNameResponse arrives here.
		_persistentReceiver = _api.Socket.PersistentReceiver();
		_persistentReceiver.On<UserBallsMessage> ("user balls", (msg) => {
			_rootModel.Account.Balls = msg.BallIds;
		});

		_persistentReceiver.On<DisplayNameResponse> ("ac:cdnr", (msg) => {
			_rootModel.Account.DisplayName = msg.DN;
		});

		// Static event: every persistent account update rewrites both pref entries.
		GolfMini.Model.Account.OnUpdatedPersistent += persistUserData;
	}

	public bool IsAutologinEnabled  {
		get {
			return _isAutologinEnabled;
		}
	}

	public bool SocialLoginAlreadyHappenedOnThisDevice  {
		get {
			return _socialLoginAlreadyHappenedOnThisDevice;
		}
	}


	/// <summary>
	/// With no saved user data, Courses and Clubs each start as the single id 1; saved data is
	/// populated onto the existing Account object rather than replacing it.
	/// </summary>
	private void loadPersistedUserData()
	{
		var userBalls = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString(_userBallsPrefKey);
		if (!string.IsNullOrEmpty (userBalls)) {
			_rootModel.Account.Balls = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(userBalls);
		}

		var userdata = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString(_persistedUserDataPKey);
		if (!string.IsNullOrEmpty(userdata)) {
			JsonConvert.PopulateObject(userdata, _rootModel.Account);
		} else {
			_rootModel.Account.Courses = new List<int> { 1 };
			_rootModel.Account.Clubs = new List<int> { 1 };
		}

	}

	/// <summary>
	/// Only members picked by a contract resolver built for IPersistedUserData are written; Balls
	/// goes under its own key, and one Save flushes both entries.
	/// </summary>
	private void persistUserData()
	{
		JsonSerializerSettings settings = new JsonSerializerSettings();
		settings.ContractResolver = new InterfaceContractResolver(typeof(IPersistedUserData));

		var userdata = Newtonsoft.Json.JsonConvert.SerializeObject (_rootModel.Account, Formatting.None, settings);

		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString(_persistedUserDataPKey, userdata);

		var userBalls = Newtonsoft.Json.JsonConvert.SerializeObject (_rootModel.Account.Balls);
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString(_userBallsPrefKey, userBalls);

		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();

		_log.Info("Persisted user data was saved");
	}

	private class UserBallsMessage
	{
		public List<int> BallIds { set; get; }
	}

	/// <summary>
	/// Only the first call counts, and it triggers a social login only when a social login is
	/// already known for this device.
	/// </summary>
	public void StartMenuLoaded()
	{
		if (!_alreadyPerformedStartupAutologin) {
			_alreadyPerformedStartupAutologin = true;

			if (_socialLoginAlreadyHappenedOnThisDevice)
			{
				PerformAutoLogin();
			}
		}

	}

	/// <summary>
	/// Does nothing when autologin is disabled; the authentication result arrives asynchronously in
	/// unitySocialCallback.
	/// </summary>
	public void PerformAutoLogin()
	{
		if (_isAutologinEnabled) {
			if (!_playGamePlatformActivated) {
				_log.Info ("Activating PlayGamesPlatform...");
				_playGamePlatformActivated = true;
				GooglePlayGames.PlayGamesPlatform.Activate ();
			}

			UnityEngine.Social.localUser.Authenticate (unitySocialCallback);
		}
	}

	void Socket_OnSuccessfulAutoLoginOrTokenLogin (APIUserModel userinfo)
	{
		_log.Info ("successful auto login with the server");
		// The model is reset from the server data before the event so listeners see the new
		// account.
		_rootModel.Account.Clear (userinfo);

		onLoggedIn();
	}

	void onLoggedIn()
	{
		OnUserWasLoggedIn.Invoke();

		Bugsnag.AddToTab("user", "username", _rootModel.Account.DisplayName);
	}

	/// <summary>
	/// On success the platform user id is stored, so on the next launch the constructor calls
	/// LoginWithSocial directly with it.
	/// </summary>
	void unitySocialCallback (bool success)
	{
		if (success) {
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString(_existingSocialIdPrefKey, UnityEngine.Social.localUser.id);
			_socialLoginAlreadyHappenedOnThisDevice = true;

			_log.Info("SocialAPI authentication successful");

			ELoginType? platform = getPlatformLoginType();

			_api.Socket.LoginOrRegisterWithSocial(platform.Value, UnityEngine.Social.localUser.id, UnityEngine.Social.localUser.userName);
		} else {
			_log.Info ("GameCenter authentication failed");
		}
	}

	static ELoginType? getPlatformLoginType()
	{
		return ELoginType.GooglePlayGameServices;
	}

	void Api_OnAuthenticationRefused ()
	{
		_log.Info ("Logging the user out because authentication was refused on an api call.");
		// Any refused API call logs the user out.
		Logout ();
	}

	private class LoginAPIReturn : APIUserModel, IPostReturn
	{
		public bool Ok { set; get; }
		public int ReturnCode { set; get; }
	}

	/// <summary>
	/// The error callback receives (isInvalidCredentials, title, message): ReturnCode 1 is an
	/// unknown email, 2 a wrong password, and both pass true. Any other failure code calls neither
	/// callback. A transport failure passes false with null texts, and the callback's bool result
	/// becomes the failure handler's result. On success, the model and credentials are stored
	/// before success() and the logged-in event.
	/// </summary>
	public void Login (string email, string password, Func<bool, string, string, bool> error, Action success)
	{
		_api.POST<LoginAPIReturn>("login", new { Email = email, Password = password }, ret => {
			
			if (ret.Ok)
			{
				loginUserWithEmail(email, password, ret);
			
				success();
				onLoggedIn();
			}
			else {
				if (ret.ReturnCode == 1) {
					error (true, "Email inconnu", string.Format("Il n'existe aucun joueur inscrit avec l'adresse email {0}. ", email));
				} else if (ret.ReturnCode == 2) {
					error (true, "Mot de passe incorrect", string.Format("Le mot de passe saisi est incorrect."));
				}
			}

		}, code => error (false, null, null));
	}

	/// <summary>
	/// The stored social id and persisted user data are kept, so a social auto-login still happens
	/// on the next launch.
	/// </summary>
	public void Logout ()
	{
		_rootModel.Account.DisplayName = null;

		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey("UserCredentials");
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();

		OnUserLoggedOut.Invoke();
	}

	public void ChangeDisplayName(string displayName)
	{
		_api.Socket.Send ("ac:cdn", new { DN = displayName });
	}

	class DisplayNameResponse
	{
		public string DN { set; get; }
	}

	/// <summary>
	/// The trimmed display name is what gets sent and shown in the name-taken message. ReturnCode 1
	/// means the email is in use and 2 means the name is taken. A transport failure calls
	/// error(null, null) and returns false.
	/// </summary>
	public void Register (string email, string displayName, string password, Action<string, string> error, Action success)
	{
        displayName = displayName.Trim();
        
		_api.POST<LoginAPIReturn>("register", new { Email = email, DisplayName = displayName, Password = password }, ret => {
			
            if (ret.Ok)
			{
				loginUserWithEmail(email, password, ret);
			
				success();
				onLoggedIn();
			}
			else {
				if (ret.ReturnCode == 1) {
                    error("Email deja utilise", string.Format("Un compte a déjà été créé avec votre adresse email ({0}), cliquer sur Annuler puis \"J'ai déjà un compte\" afin de vous connecter avec cette adresse. ", email));
				} else if (ret.ReturnCode == 2) {
                    error("Nom deja utilise", string.Format("Il existe déjà un joueur ayant {0} comme nom d'affichage.", displayName));
				}
			}

		}, code => {
            error(null, null);
            return false;
        });
	}

	public bool HasCredentials
	{
		get
		{
			return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("UserCredentials");
		}
	}

	/// <summary>
	/// Resets the account model, switches API authentication to this email and password, and saves
	/// both as JSON for tryLoginFromPersistedCredentials.
	/// </summary>
	private void loginUserWithEmail (string email, string password, APIUserModel userModel)
	{
		_rootModel.Account.Clear (userModel);

		_api.AuthenticateWithPassword (email, password);

		var persConfig = new PersistedCredentials {
			Email = email,
			Password = password
		};
		
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString ("UserCredentials", Newtonsoft.Json.JsonConvert.SerializeObject (persConfig));
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save ();

	}

	class PersistedCredentials
	{
		public string Email {
			set;
			get;
		}
		public string Password {
			set;
			get;
		}
	}

	/// <summary>
	/// If the stored credentials are rejected, it logs out and deletes them so they are not
	/// retried; a transport failure keeps them. The success callback is empty because Login already
	/// raises OnUserWasLoggedIn.
	/// </summary>
	private void tryLoginFromPersistedCredentials()
	{
		if (!_rootModel.Account.IsLoggedIn) {
			var jconfig = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("UserCredentials");
			if (!String.IsNullOrEmpty (jconfig)) {
				PersistedCredentials credentials = Newtonsoft.Json.JsonConvert.DeserializeObject<PersistedCredentials> (jconfig);
				Login(credentials.Email,
				      credentials.Password,
				      (bool isInvalidCredentials, string x, string y) => {
						if (isInvalidCredentials) {
							Logout();

							CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey("UserCredentials");
							CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
						}
						return true;
					},
					() => {
						
					});
			}
		}
	}
}
}
