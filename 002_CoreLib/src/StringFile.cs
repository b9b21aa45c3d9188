/*
 * Scans a string once through static fields that all instances share. '#' skips through the next
 * newline, a backslash skips through the next '/', and any other character makes ParseBody consume
 * the rest.
 */
using System.Collections.Generic;
using System.Text;

namespace CoreLib {
	public class StringFile{
		static int iterator;
		static char c;
		static string text;
		static StringBuilder sb = new StringBuilder(50);
		static List<string> strings = new List<string>();
		List<string[]> Information = new List<string[]>();
		public StringFile(string Text){
			text = Text;
			iterator = 0;
			while (iterator < text.Length) {
				c = text [iterator++];
				if (FirstCharacter ()) {
				} else ParseBody ();
			}
			text = null;
		}
		static bool FirstCharacter(){
			if (c == '#') {
				LineComment();
				return true;
			}
			if (c == '\\') {
				LongComment ();
				return true;
			}
			return false;
		}
		static void LineComment(){
			while (iterator < text.Length) {
				c = text [iterator++];
				if (c == '\n')
					return;
			}
		}
		/// <summary>
		/// For '\ab/c', scanning resumes at 'c' after this returns.
		/// </summary>
		static void LongComment (){
			while (iterator < text.Length) {
				c = text [iterator++];
				if (c == '/')
					return;
			}
		}
		static void ParseBody(){
			while (iterator < text.Length){
				c = text [iterator++];
			}
		}
	}
}
