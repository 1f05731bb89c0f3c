/*
 * Extension method that sets a thread's name and then starts the thread, so the name is set before
 * it runs.
 */
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Data.Objects.DataClasses;
using System.Threading;

namespace BLL
{
	public static class ThreadExtensions
	{
		public static void Start2BLL(this Thread t, string Name)
		{
			t.Name = Name;
			t.Start();
		}
	}
}
