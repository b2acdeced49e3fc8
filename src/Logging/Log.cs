using System;

namespace DRAVEVIO.Robotics.Paint.Logging
{
	/// <summary>
	/// Writes each message as one line (time, severity, text) to standard error.
	/// </summary>
	public static class Log
	{
		public enum Severity
		{
			Information,
			Error,
		}

		public static void Msg( Severity severity, String text )
		{
			Console.Error.WriteLine( DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+" "+severity.ToString()+" "+text );
		}

		public static void Exception( System.Exception e )
		{
			Msg( Severity.Error, e.ToString() );
		}
	}
}
