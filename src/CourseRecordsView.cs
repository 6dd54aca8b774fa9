/*
 * Shows one course's high scores at a time, fetched page by page from the server through the
 * controller passed to Init, which must run before any other call. NextCourse and PreviousCourse
 * move the course index and call Refresh. Refresh resets paging, destroys all rows and loads page
 * 0. LoadNextResults loads the next page but keeps the rows in the top panel. Each fetched record
 * becomes a copy of one of the hidden template rows. The course buttons stay non-interactable
 * while a request is pending.
 */
using System;
using System.Collections.Generic;
using Talletra;
using GolfMini;
using UnityEngine;
using UnityEngine.UI;

public class CourseRecordsView : MonoBehaviour{
	public ScrollRect ScrollView;
	public GameObject WRContentPanel;
	public GameObject NextResultsButton;
	public GameObject ScrollContentPanel;
	public GameObject ProgressWheel;
	
	private GolfMini.Model.RootModel _rootModel;
	
	public GameObject WRLinePanel;
	public GameObject LinePanel;
	public GameObject AlternateLinePanel;
	public GameObject NextCourseButton;
	public GameObject PreviousCourseButton;
	public Text Title;
	private CourseRecordsController _courseRecordsController;
	
	public Color LoggedInPlayerBackgroundColor;
	public Color LoggedInPlayerTextColor;
	
	public Color BlueScoreColor;
	public Color GreenScoreColor;
	public Color RedScoreColor;
	public Color BlackScoreColor;
	
	private int _page;
	private Talletra.IDelayedMethodInvoker _delayed;
	private int _currentCourseIndex;
	
	private int _currentPosScore;
	private int _currentPos;
	
	/// <summary>
	/// Score colour bands used by fillPlayerLine: 19 or less is blue, 20 to 24 is green, 25 to 29
	/// is red, and 30 or more is black.
	/// </summary>
	private int _blueMaxScore = 19;
	private int _greenMaxScore = 24;
	private int _redMaxScore = 29;
	
	private int _pageSize = 75;
	/// <summary>
	/// _lines holds every spawned row so Refresh can destroy them all. _nonWrLines holds only the
	/// rows in the scroll panel, so a page change can keep the top rows.
	/// </summary>
	public List<GameObject> _lines = new List<GameObject>();
	public List<GameObject> _nonWrLines = new List<GameObject>();
	/// <summary>
	/// At most this many leading rows of a page go to WRContentPanel, and only if they tie the
	/// first score.
	/// </summary>
	private int _maxSeparatedWR = 5;
	
	
	public void Init(GolfMini.Model.RootModel rootModel, CourseRecordsController courseRecordsController, Talletra.IDelayedMethodInvoker delayed){
		_courseRecordsController = courseRecordsController;
		_rootModel = rootModel;
		_delayed = delayed;
		
		// The three row panels are templates that get cloned in loadLines, so they are hidden
		// here.
		WRLinePanel.SetActive(false);
		LinePanel.SetActive(false);
		AlternateLinePanel.SetActive(false);
		_currentCourseIndex = 0;
		updateNextAndPreviousCourseButtonVisibility();
	}
	
	/// <summary>
	/// Button visibility is computed before the wrap check. An index past the last course is reset
	/// to 0 only afterwards, so that call still shows the buttons for the out-of-range index.
	/// </summary>
	private void updateNextAndPreviousCourseButtonVisibility(){
		PreviousCourseButton.SetActive(_currentCourseIndex>0);
		NextCourseButton.SetActive(_currentCourseIndex < _rootModel.AllCourses.Count-1);
		
		if(_currentCourseIndex >= _rootModel.AllCourses.Count)
			_currentCourseIndex = 0;
	}
	
	public void NextCourse(){
		_currentCourseIndex++;
		updateNextAndPreviousCourseButtonVisibility();
		
		Refresh();
	}
	
	public void PreviousCourse(){
		_currentCourseIndex--;
		updateNextAndPreviousCourseButtonVisibility();
		
		Refresh();
	}

	public void Refresh() {
		// Position tracking restarts here but not in LoadNextResults, so ranks continue across
		// pages.
		_page = 0;
		_currentPos = 0;
		_currentPosScore = 0;

		var course = _rootModel.AllCourses[_currentCourseIndex];
		NextResultsButton.SetActive(false);
		Title.text = Translation.Get("COMMON_HIGHSCORES") + " - " + Translation.Get(course.TranslationKey);

		var prevCourseButton = PreviousCourseButton.GetComponent<Button>();
		var nextCourseButton = NextCourseButton.GetComponent<Button>();
			
		prevCourseButton.interactable = false;
		nextCourseButton.interactable = false;

		destroyAllLines();
		scrollToTop();
		loadLines(()=>{
			prevCourseButton.interactable = true;
			nextCourseButton.interactable = true;
		});
	}

	public void LoadNextResults() {
		_page++;
		// Only the scroll-panel rows are removed, so the top rows from page 0 stay visible while
		// later pages load.
		destroyAllNonWRLines();
		NextResultsButton.SetActive(false);
		// Course buttons are locked until the page comes, as in Refresh.
		PreviousCourseButton.GetComponent<Button>().interactable = false;
		NextCourseButton.GetComponent<Button>().interactable = false;
		
		loadLines(()=>{
			scrollToTop();
			PreviousCourseButton.GetComponent<Button>().interactable = true;
			NextCourseButton.GetComponent<Button>().interactable = true;
		});
	}
	
	private void scrollToTop()
	{
		// The scroll reset runs through the delayed invoker rather than inline. A normalized Y of
		// 1 is the top of a ScrollRect.
		_delayed.InvokeLater(()=>{
			ScrollView.StopMovement();
			ScrollView.normalizedPosition = ScrollView.normalizedPosition.ChangeY(1.0f);
		}, 0.001f);
	}
	
	private void loadLines(Action onResultsReceived){
		var course = _rootModel.AllCourses[_currentCourseIndex];
		ProgressWheel.SetActive(true);

		// The offset is the page times 75. For example, page 2 asks the server for records 150 to
		// 224.
		int offset = _page * _pageSize;
		int count = _pageSize;

		_courseRecordsController.FetchRecordsFromServer(course, (data)=>{
            // The callback re-enables the course buttons before any row is built.
            if(onResultsReceived != null)
				onResultsReceived();

			// More results exist if the rows shown so far are below TotalCount. For example, on
			// page 0 with 75 records and a total of 100, 75 is less than 100, so the button shows.
			if(_page*_pageSize + data.ScoresPerPlayer.Count < data.TotalCount)
				NextResultsButton.SetActive(true);
			
			List<CourseRecord> records = data.ScoresPerPlayer;
			ProgressWheel.SetActive(false);
			int firstPosScore = 0;
			bool nextShouldBeAlternate = false;
			
			for(int i=0;i<records.Count; i++){
				var record = records[i];
				
				// The first-place score is taken only on page 0, from its first record.
				if(_page == 0 && firstPosScore == 0)
					firstPosScore = record.Total;
				
				// The position advances only when the total rises, so tied totals share a rank.
				// For example, totals 18, 18, 20 on page 0 get positions 1, 1, 3, and a rise at
				// i=0 on page 1 gives 76.
				if(record.Total > _currentPosScore){
					_currentPos = (_page*_pageSize) + i+1;
					_currentPosScore = record.Total;
				}
				
				GameObject instance;
				
				// A row goes to the top panel when it ties the first-place score and is among the
				// first five of the page. Other rows alternate between the two row templates.
				if(record.Total == firstPosScore && i < _maxSeparatedWR){
					instance = (GameObject)GameObject.Instantiate(WRLinePanel);
					WRContentPanel.AddUIChild(instance);
					
					fillPlayerLine(_currentPos, record, instance);
				}else{
					if(!nextShouldBeAlternate){
						instance = (GameObject)GameObject.Instantiate(LinePanel);
					}else{
						instance = (GameObject)GameObject.Instantiate(AlternateLinePanel);
					}
					
					ScrollContentPanel.AddUIChild(instance);
					
					fillPlayerLine(_currentPos, record, instance);
					nextShouldBeAlternate = !nextShouldBeAlternate;
					_nonWrLines.Add(instance);
				}
				
				_lines.Add(instance);
			}
			
			// Moving the button to the last sibling keeps it after the rows just added to its
			// parent.
			NextResultsButton.transform.SetAsLastSibling();
		}, offset, count);
	}
	
	private void destroyAllLines(){
		foreach(GameObject line in _lines)
			Destroy(line);
		_lines.Clear();
		_nonWrLines.Clear();
	}
	
	private void destroyAllNonWRLines(){
		foreach(GameObject line in _nonWrLines){
			// Removing these rows from _lines as well keeps destroyAllLines from touching objects
			// that are already destroyed.
			_lines.Remove(line);
			Destroy(line);
		}
		_nonWrLines.Clear();
	}
	
	/// <summary>
	/// The child indices must match the row prefab. Child 0 holds the position text, child 1 is the
	/// name background with the name text inside it, and child 2 is the points background with the
	/// points text inside it.
	/// </summary>
	private void fillPlayerLine (int currentPosition, CourseRecord record, GameObject lineGO){
		lineGO.SetActive(true);
		
		Image playerNameBackgroundImage = lineGO.transform.GetChild(1).gameObject.GetComponent<Image>();
		Text playerPositionLabel = lineGO.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>();
		Text playerNameLabel = playerNameBackgroundImage.transform.GetChild(0).gameObject.GetComponent<Text>();
		Text playerPointsLabel = lineGO.transform.GetChild(2).GetChild(0).gameObject.GetComponent<Text>();
		Image pointsBackgroundImage = lineGO.transform.GetChild(2).gameObject.GetComponent<Image>();
		
		if(record.Total <= _blueMaxScore){
			pointsBackgroundImage.color = BlueScoreColor;
		}else if(record.Total <= _greenMaxScore){
			pointsBackgroundImage.color = GreenScoreColor;
		}else if(record.Total <= _redMaxScore){
			pointsBackgroundImage.color = RedScoreColor;
		}else{
			pointsBackgroundImage.color = BlackScoreColor;
		}
		
		// The signed-in player is recognised by matching the display name, not by an id.
		if(_rootModel.Account.IsLoggedIn && record.PlayerName == _rootModel.Account.DisplayName){
			playerNameBackgroundImage.color = LoggedInPlayerBackgroundColor;
			playerNameLabel.color = LoggedInPlayerTextColor;
		}
		
		string position;
		
		// Everyone at position 1 shows the translated world-record label instead of a number,
		// including tied players.
		if(currentPosition == 1){
			position = Translation.Get("WORLD_RECORD_ABBREV");
		}else{
			position = currentPosition.ToString();
		}
		
		playerPositionLabel.text = position;
		playerNameLabel.text = record.PlayerName;
		playerPointsLabel.text = record.Total.ToString();
	}
}
