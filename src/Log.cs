/*
 * Routes log messages through one lazily created Log instance. Each message goes to every
 * registered observer in the order they were added, then to Unity's Debug.Log. The string and
 * exception helpers wrap text in a LogMessage with a severity and leave timestamp and component at
 * their defaults. deferr has the callback shape Deferred chains use, so it can be attached as an
 * errback.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class LogMessage
{
	public string message;
	public long timestamp;
	public LogSeverity severity;
	public string component;
}

public class Log
{
	List<logObserver> logObservers;

	private static Log theLogger;
	private Log() 
	{
		logObservers = new List<logObserver>();
	}
	public static Log getInstance()
	{
		if(theLogger == null)
		{
			theLogger = new Log();
		}
		return theLogger;
	}

	public void addLogObserver(logObserver observer)
	{
		logObservers.Add(observer);
	}

	public void removeLogObserver(logObserver observer)
	{
		logObservers.Remove(observer);
	}

	public void log(LogMessage logMessage)
	{
		foreach(logObserver observer in logObservers)
		{
			observer(logMessage);
		}
		
		Debug.Log(logMessage.message); //also send to the standard logger
	}

	public void log(string logMessage)
	{
		LogMessage msg = new LogMessage();
		msg.message = logMessage;
		msg.severity = LogSeverity.info;

		log(msg);
	}

	public void log(string logMessage, LogSeverity severity)
	{
		LogMessage msg = new LogMessage();
		msg.message = logMessage;
		msg.severity = severity;

		log(msg);
	}

	public void err(Exception error)
	{
		LogMessage msg = new LogMessage();
		msg.message = error.ToString();
		msg.severity = LogSeverity.error;

		log(msg);
	}

	/// <summary>
	/// Returning the error unchanged keeps an Exception as the chain's result, so later errbacks
	/// still see the failure.
	/// </summary>
	public object deferr(object error, object[] args)
	{
		Exception exception = error as Exception;
		if(exception != null)
		{
			err(exception);
		}
		else
		{
			log(Convert.ToString(error), LogSeverity.error);
		}
		return error;
	}
}
