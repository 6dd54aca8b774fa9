/*
 * Collects motion samples into one text buffer during a session and, when the session ends, posts
 * the buffer as the form field "accelData" from a coroutine. StartSession has to run first,
 * because it creates the buffer that AddSample appends to and that SendDataCoroutine reads. When
 * the request completes, the result is reported through Dbg.Var as the error text or "ok".
 */
using UnityEngine;
using System.Collections;
using System.Text;

public class AccelerometerWebDebug : MonoBehaviour 
{
	const string _valueSeparator = ";";
	const string _sampleSeparator = "|";
	
	StringBuilder _sbData;

	public void StartSession()
	{
		Debug.Log("starting new debug session");
		_sbData = new StringBuilder();
	}
	
	public void AddSample(string strType, float x, float y, float t, int frameCount)
	{
		// Each sample becomes type;x;y;t;frame followed by "|". For example, ("a", 1, 2, 0.5, 10)
		// appends "a;1;2;0.5;10|".
		_sbData.Append(strType).Append(_valueSeparator).Append(x.ToString()).Append(_valueSeparator).Append(y.ToString()).Append(_valueSeparator).Append(t).Append(_valueSeparator).Append(frameCount).Append(_sampleSeparator);
	}
	
	public void EndSessionAndSendData()
	{
		StartCoroutine(SendDataCoroutine());
	}
	
	IEnumerator SendDataCoroutine()
	{
		Debug.Log("end data session, will send data "+Time.time);
		WWWForm formOutput = new WWWForm();
		string strOutput = _sbData.ToString();
		// Drops the "|" that follows the last sample, so the sent text ends with a value.
		strOutput = strOutput.Remove(strOutput.Length-1, 1);
		formOutput.AddField("accelData", strOutput);
		WWW wwwOutput = new WWW("http://192.168.0.12:8080/Post.aspx", formOutput);
		// Suspends the coroutine until the request finishes, so error is only read after
		// completion.
		yield return wwwOutput;
		if (wwwOutput.error != null) 
		{
			Dbg.Var("www status", wwwOutput.error);
		}
		else
		{
			Dbg.Var("www status", "ok");
		}
		Debug.Log("data sent "+Time.time);
	}
}
