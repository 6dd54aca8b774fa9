/*
 * Client-side account state: identity, currencies, owned ball, club and course ids, and ball
 * capacity. Clear reloads everything from an APIUserModel. The notifying setters and Clear raise a
 * per-field SceneEvent and then the static OnUpdatedPersistent event. The SceneEvents are static,
 * so every instance exposes the same shared events.
 */
using System;
using System.Collections.Generic;
using Talletra;

namespace GolfMini.Model
{
	public class Account : IPersistedUserData
	{
		private List<int> _balls = new List<int>();
		private List<int> _clubs = new List<int>();
		private List<int> _courses = new List<int>();
		private int _instanceCreationCount;

		/// <summary>
		/// Static fields shared by every instance; the instance properties below only hand these
		/// out.
		/// </summary>
		private static SceneEvent _creditsUpdated = new SceneEvent(true);
		private static SceneEvent _goldCreditsUpdated = new SceneEvent(true);
		private static SceneEvent _ballsUpdated = new SceneEvent(true);
		private static SceneEvent _clubsUpdated = new SceneEvent(true);
		private static SceneEvent _coursesUpdated = new SceneEvent(true);
		private static SceneEvent _displayNameUpdated = new SceneEvent(true);
		private static SceneEvent _ballCapacityUpdated = new SceneEvent(true);

		/// <summary>
		/// Fired after every notifying setter and at the end of Clear; it starts as an empty
		/// delegate, so Invoke never hits null.
		/// </summary>
		public static event Action OnUpdatedPersistent = delegate {};
		
		public Account()
		{
			if (_instanceCreationCount > 0) {
				throw new Exception("Don't create new instances of this class or it won't work well. Only MainConfiguration creates the instance once");
			}

			_instanceCreationCount++;
		}

		public int LadderPoints {get; set;}

		/// <summary>
		/// Writes the backing fields directly so no per-field events fire part-way through, then
		/// raises each field event once and OnUpdatedPersistent last, so listeners see a fully
		/// loaded account. The free game counts are reset to 0 rather than taken from the model.
		/// </summary>
		public void Clear(APIUserModel userModel)
		{
			FreeLadderGamesLeft = 0;
			FreeSoloGamesLeft = 0;

			Token = userModel.Token;
			_displayName = userModel.DisplayName;
			LadderPoints = userModel.LadderPoints;
			_id = userModel.Id;
			_credits = userModel.Credits;
			_goldCredits = userModel.GoldCredits;
			_ballCapacity = userModel.BallCapacity;

			// Null lists from the model become empty lists, so Balls, Clubs and Courses are
			// non-null after Clear; non-null lists are stored by reference and shared with
			// userModel.
			if (userModel.Balls == null) {
				_balls = new List<int>();
			} else {
				_balls = userModel.Balls;
			}

			if (userModel.Clubs == null) {
				_clubs = new List<int>();
			} else {
				_clubs = userModel.Clubs;
			}

			if (userModel.Courses == null) {
				_courses = new List<int>();
			} else {
				_courses = userModel.Courses;
			}

			notifyCreditsUpdated();
			notifyGoldCreditsUpdated();
			notifyBallsUpdated();
			notifyDisplayNameUpdated();
			notifyBallCapacityUpdated();
			notifyClubsUpdated();
			notifyCoursesUpdated();
			notifyUpdatedPersistent();
		}

		public SceneEvent CreditsUpdated {
			get { return _creditsUpdated; }
		} 

		public SceneEvent GoldCreditsUpdated {
			get { return _goldCreditsUpdated; }
		} 

		public SceneEvent BallsUpdated {
			get { return _ballsUpdated; }
		} 

		public SceneEvent ClubsUpdated {
			get { return _clubsUpdated; }
		} 

		public SceneEvent CoursesUpdated {
			get { return _coursesUpdated; }
		} 

		public SceneEvent BallCapacityUpdated {
			get { return _ballCapacityUpdated; }
		}

		public SceneEvent DisplayNameUpdated {
			get { return _displayNameUpdated; }
		}

		private void notifyUpdatedPersistent ()
		{
			OnUpdatedPersistent.Invoke();
		}

		private void notifyCreditsUpdated ()
		{
			_creditsUpdated.Invoke();
		}

		private void notifyGoldCreditsUpdated ()
		{
			_goldCreditsUpdated.Invoke();
		}

		private void notifyBallsUpdated ()
		{
			_ballsUpdated.Invoke();
		}

		private void notifyDisplayNameUpdated ()
		{
			_displayNameUpdated.Invoke();
		}

		private void notifyClubsUpdated ()
		{
			_clubsUpdated.Invoke();
		}

		private void notifyCoursesUpdated ()
		{
			_coursesUpdated.Invoke();
		}

		private void notifyBallCapacityUpdated ()
		{
			_ballCapacityUpdated.Invoke();
		}

		/// <summary>
		/// Id, Token, LadderPoints and the free-game counts have plain setters that raise no
		/// events.
		/// </summary>
		private int _id;
		public int Id {
			get { return _id; }
			set { _id = value; }
		}

		private string _displayName;
		public string DisplayName {
			get { return _displayName; }
			set {
				_displayName = value;
				notifyDisplayNameUpdated();
				notifyUpdatedPersistent();
			}
		}

		public string Token { get;set; }

		private int _credits;
		public int Credits {
			get { return _credits; }
			set { 
				_credits = value;
				notifyCreditsUpdated();
				notifyUpdatedPersistent();
			}
		}

		private int _goldCredits;
		public int GoldCredits {
			get { return _goldCredits; }
			set { 
				_goldCredits = value;
				notifyGoldCreditsUpdated();
				notifyUpdatedPersistent();
			}
		}

		public int FreeLadderGamesLeft { get; set; }

		public int FreeSoloGamesLeft { get; set; }

		/// <summary>
		/// Only reassigning the list raises BallsUpdated; Add or Remove on the returned list
		/// changes state without any event. Clubs and Courses behave the same way.
		/// </summary>
		public List<int> Balls { 
			get { return _balls; } 
			set {
				_balls = value;
				notifyBallsUpdated();
				notifyUpdatedPersistent();
			}
		}

		public List<int> Clubs {
			get { return _clubs; }
			set {
				_clubs = value;
				notifyClubsUpdated();
				notifyUpdatedPersistent();
			}
		}

		public List<int> Courses {
			get { return _courses; }
			set {
				_courses = value;
				notifyCoursesUpdated();
				notifyUpdatedPersistent();
			}
		}

		private int _ballCapacity;
		public int BallCapacity {
			get {return _ballCapacity;}
			set {
				_ballCapacity = value;
				notifyBallCapacityUpdated();
				notifyUpdatedPersistent();
			}
		}

		/// <summary>
		/// An empty Token with a non-empty DisplayName still counts as logged in; both null or
		/// empty gives false.
		/// </summary>
		public bool IsLoggedIn
		{
			get
			{
				return !string.IsNullOrEmpty(Token) || !string.IsNullOrEmpty(DisplayName);
			}
		}
	}
}
