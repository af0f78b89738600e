/*
 * Holds an object type name together with its format string.
 */
using System;

namespace Odf2Xaml
{
	public class FormatForType
	{
		public String ObjectType { get; set; } 
		
		public String ObjectFormat { get; set; } 
	}
}
