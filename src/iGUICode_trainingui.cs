/*
 * Training lane screen behaviour that holds the level and training controllers and publishes
 * itself through a static instance set in Awake.
 */
using System;
using Talletra;
using UnityEngine;
using iGUI;
using GolfMini;
using GolfMini.Model;
using GolfMini.Anim;
using Talletra.UI.IGUI;
using Talletra.UI.Manager;
using I2.Loc;
using Talletra.Logging;
using Talletra.PubSub;

using Random = UnityEngine.Random;

/// <summary>
/// Controller of the full training lane
/// </summary>
public class iGUICode_trainingui : MonoBehaviour
{
	public LevelController LevelController { get; set; }

	[HideInInspector]
	public iGUIRoot UIRoot;

	public TrainingController TrainingController { get; set; }
	public TrainingLanePlay LaneModel { set { } }

	/// <summary>
	/// Holds the most recently awoken instance; getInstance returns null until one has woken.
	/// </summary>
	private static iGUICode_trainingui instance;
	private iGUICode_debugui _debugUI;

	void Awake ()
	{
		instance = this;
	}

	public static iGUICode_trainingui getInstance ()
	{
		return instance;
	}
}
