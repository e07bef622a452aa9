// Stand-in for the Flurry analytics plugin (Flurry.Instance), for the console port: keeps a log of every event.
using System.Collections.Generic;
using UnityEngine;

public class Flurry
{
	public class LoggedEvent
	{
		public string Name;
		public Dictionary<string, string> Parameters;
		public bool Timed;
		public bool Ended;
		public float StartTime;
		public float Duration;
	}

	private static readonly Flurry s_instance = new Flurry();
	private readonly List<LoggedEvent> m_events = new List<LoggedEvent>();
	private bool m_enabled = true;

	public static Flurry Instance { get { return s_instance; } }

	// Every event Flurry accepted, in order, for tests to read.
	public List<LoggedEvent> Events { get { return m_events; } }

	public bool Enabled
	{
		get { return m_enabled; }
		set { m_enabled = value; }
	}

	public void LogEvent( string eventName )
	{
		LogEvent( eventName, null, false );
	}

	public void LogEvent( string eventName, bool timed )
	{
		LogEvent( eventName, null, timed );
	}

	public void LogEvent( string eventName, Dictionary<string, string> parameters )
	{
		LogEvent( eventName, parameters, false );
	}

	public void LogEvent( string eventName, Dictionary<string, string> parameters, bool timed )
	{
		if ( !m_enabled )
		{
			return;
		}
		// Events are only kept in this list and never sent anywhere, unlike the Flurry SDK, which
		// reports them to Flurry's servers.
		m_events.Add( new LoggedEvent
		{
			Name = eventName,
			Parameters = parameters != null ? new Dictionary<string, string>( parameters ) : new Dictionary<string, string>(),
			Timed = timed,
			StartTime = Time.time
		} );
	}

	// Ends the latest open timed event of that name; its parameters are updated with the given ones. No open event: nothing happens.
	public void EndTimedEvent( string eventName, Dictionary<string, string> parameters )
	{
		LoggedEvent open = m_events.FindLast( e => e.Timed && !e.Ended && e.Name == eventName );
		if ( open == null )
		{
			return;
		}
		open.Ended = true;
		open.Duration = Time.time - open.StartTime;
		if ( parameters != null )
		{
			foreach ( KeyValuePair<string, string> kvp in parameters )
			{
				open.Parameters[kvp.Key] = kvp.Value;
			}
		}
	}
}
