/*
 * Generic front for ObscuredPrefs. Get and Set pick the typed method that matches T at run time
 * and pass the value through object casts, which box and unbox without any numeric conversion.
 * Supported types are bool, double, float, int, long, string and Vector3; any other T throws.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace GolfMini
{
	public static class ObscuredPrefsExt
	{
		public static T Get<T>(string key, T defaultValue)
		{
			if(typeof(T) == typeof(bool))
			{
				// The cast through object is needed because generic code cannot convert T to bool
				// directly. At run time it is a plain unbox, since T is bool here.
				return (T)(object)ObscuredPrefs.GetBool(key, (bool)(object)defaultValue);
			}

			if(typeof(T) == typeof(double))
			{
				return (T)(object)ObscuredPrefs.GetDouble(key, (double)(object)defaultValue);
			}

			if(typeof(T) == typeof(float))
			{
				return (T)(object)ObscuredPrefs.GetFloat(key, (float)(object)defaultValue);
			}

			// Enums are stored as int. The (int)(object) unbox only works for enums whose
			// underlying type is int, and Get unboxes the returned int back to T.
			if(typeof(T) == typeof(int) || typeof(T).IsEnum)
			{
				return (T)(object)ObscuredPrefs.GetInt(key, (int)(object)defaultValue);
			}

			if(typeof(T) == typeof(long))
			{
				return (T)(object)ObscuredPrefs.GetLong(key, (long)(object)defaultValue);
			}

			if(typeof(T) == typeof(string))
			{
				return (T)(object)ObscuredPrefs.GetString(key, (string)(object)defaultValue);
			}

			if (typeof(T) == typeof(Vector3))
			{
				return (T)(object)ObscuredPrefs.GetVector3(key, (Vector3)(object)defaultValue);
			}

			throw new Exception(string.Format("Type {0} is not supported by {1}.", typeof(T).Name, typeof(ObscuredPrefs).Name));
		}

		public static void Set<T>(string key, T value)
		{
			if(typeof(T) == typeof(bool))
			{
				ObscuredPrefs.SetBool(key, (bool)(object)value);
				return;
			}

			if(typeof(T) == typeof(double))
			{
				ObscuredPrefs.SetDouble(key, (double)(object)value);
				return;
			}

			if(typeof(T) == typeof(float))
			{
				ObscuredPrefs.SetFloat(key, (float)(object)value);
				return;
			}

			if(typeof(T) == typeof(int) || typeof(T).IsEnum)
			{
				ObscuredPrefs.SetInt(key, (int)(object)value);
				return;
			}

			if(typeof(T) == typeof(long))
			{
				ObscuredPrefs.SetLong(key, (long)(object)value);
				return;
			}

			if(typeof(T) == typeof(string))
			{
				ObscuredPrefs.SetString(key, (string)(object)value);
				return;
			}

			if (typeof(T) == typeof(Vector3))
			{
				ObscuredPrefs.SetVector3(key, (Vector3)(object)value);
				return;
			}
				
			throw new Exception(string.Format("Type {0} is not supported by {1}.", typeof(T).Name, typeof(ObscuredPrefs).Name));
		}
	}
}
