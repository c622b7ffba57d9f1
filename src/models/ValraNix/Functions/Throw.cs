/*
 * Static guards that throw ArgumentNullException for a null value or a null entry in an argument
 * list, and ArgumentException for a null element inside an array.
 */
using System;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
	/// <summary>
	/// Provides argument checks that throw on null values.
	/// </summary>
	class Throw
	{
		public static void ForNull(object obj)
		{
			if (obj == null)	
				throw new ArgumentNullException();
		}
		
		public static void ForNullArgs(params object[] objs)
		{
			// A null params array is accepted without throwing.
			if (objs == null)
				return;

			for(int i = 0 ; i < objs.Length ; i++)
				ForNull(objs[i]);
		}

		public static void ForNullItem(Array array)
    {
      ForNull(array);
      foreach (object item in array)
      {
        if (item == null)
        {
          throw new ArgumentException();
        }
      }
    }
	}
}
