/*
 * Data holder for a course: its id, translation key, thumbnail path and ordered list of lanes.
 */
using System.Collections.Generic;

namespace GolfMini.Model
{
	public class Course
	{
		public Course ()
		{
		}	
			
		public int Id {get;set;}
		public string TranslationKey {get;set;}
		public string ThumbnailPath {get;set;}

		public List<Lane> Lanes {get;set;}
	}
}
