/*
 * Handles Android notifications through Prime31 plugins, using EtceteraAndroid for local
 * notifications and Google Cloud Messaging for push. Scheduling saves the plugin's notification id
 * in PlayerPrefs under the given key, so a later clear can cancel it by key. Awake subscribes the
 * messaging handlers and then registers with projectNumber. A successful registration stores the
 * id and asks OnlineManager to update the device, and DoAppendDeviceData adds that id when it is
 * present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

public class NotificationManager_Android : NotificationManager 
{
	[Tooltip("This is found on the google developers console")]
	public string projectNumber; // obtain from Google developers console

	private string m_registrationId;

	protected override void DoScheduleLocalNotification(string key, long secondsFromNow, 
		string title, string subtitle, string icon, Hashtable data)
	{
		var json = data.toJson();
		int notificationId = EtceteraAndroid.scheduleNotification(new AndroidNotificationConfiguration( secondsFromNow, title, subtitle, string.Empty ) 
				{ 
					extraData = json, 
					smallIcon = icon,
				});
			
		if( !String.IsNullOrEmpty( key ) )
		{
			// A null or empty key skips saving the id, so that notification can only be removed by
			// DoClearAllLocalNotifications.
			PlayerPrefs.SetInt( key, notificationId );
		}
	}

	protected override void DoClearLocalNotification(string key)
	{
		if( !String.IsNullOrEmpty( key ) )
		{
			int notificationId = PlayerPrefs.GetInt( key );
			EtceteraAndroid.cancelNotification( notificationId );
		}
	}

	protected override void DoClearAllLocalNotifications()
	{
		EtceteraAndroid.cancelAllNotifications();
	}

	protected override void DoAppendDeviceData(Hashtable data)
	{
		// We append the GCM registration to the device information in the backend.
		if( !String.IsNullOrEmpty( m_registrationId ) )
		{
			data["gcm_id"] = m_registrationId;
		}
	}

	#region Event handlers

	void OnRemoteNotificationReceived( Dictionary<string,object> data )
	{
		// The plugin's dictionary is copied into a Hashtable so it can go through
		// ProcessExtraData.
		ProcessExtraData( new Hashtable( data ) );
	}

	void OnRemoteRegistrationSucceeded( string registrationId )
	{
		m_registrationId = registrationId;
		OnlineManager.Instance.UpdateDevice();
	}

	void OnRemoteRegistrationFailed( string error )
	{
		// Resetting the id to empty makes DoAppendDeviceData leave out gcm_id after a failed
		// registration.
		m_registrationId = string.Empty;
	}

	void OnRemoteUnregistrationSucceeded()
	{
		// Intentionally left empty
	}

	void OnRemoteUnregistrationFailed( string error )
	{
		// Intentionally left empty
	}

	#endregion

	protected override void DoCheckForNotifications()
	{
		GoogleCloudMessaging.checkForNotifications();
	}

	protected override void Awake()
	{
		base.Awake();
		
		GoogleCloudMessagingManager.notificationReceivedEvent += OnRemoteNotificationReceived;
		GoogleCloudMessagingManager.registrationSucceededEvent += OnRemoteRegistrationSucceeded;
		GoogleCloudMessagingManager.registrationFailedEvent += OnRemoteRegistrationFailed;
		GoogleCloudMessagingManager.unregistrationSucceededEvent += OnRemoteUnregistrationSucceeded;
		GoogleCloudMessagingManager.unregistrationFailedEvent += OnRemoteUnregistrationFailed;
		
		GoogleCloudMessaging.register( projectNumber );
	}
}
