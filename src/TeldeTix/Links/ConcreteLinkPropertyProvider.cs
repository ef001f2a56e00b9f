using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine;

using TeldeTix.Biofeedback;
using TeldeTix.Data;


namespace TeldeTix.Links
{
	/// <summary>Concrete implementation of a local link property provider.</summary>
	public class ConcreteLinkPropertyProvider<T> : ILinkPropertyProvider<T>
	{
		/// <summary>Creates the provider for the given links, reading the measurements of the specified device.</summary>
		public ConcreteLinkPropertyProvider(IDevice device, IMeasurementRegistry measurementRegistry, IDictionary<T, LinkPropertyConfigurationSettings> configurationSettings)
		{
			this.device = device;
			this.measurementRegistry = measurementRegistry;
			linkData = new Dictionary<T, LinkData>();
			measurementLinks = new Dictionary<string, IList<T>>();
			linkPropertyProviderEvents = new ConcreteLinkPropertyProviderEvents<T>();
			linkPropertyProviderEvents.UseStateChanged += OnLinkPropertyProviderEventsUseStateChanged;
			// Links update from the start; nothing else turns them on.
			linkPropertiesUpdating = true;
			foreach (var entry in configurationSettings)
			{
				linkPropertyProviderEvents[entry.Key].UseStateChanged += OnLinkPropertyEventsUseStateChanged;
				SetLinkPropertyConfigurationSettings(entry.Key, entry.Value);
			}
		}

		/// <summary>Find a link property for the specified link.</summary>
		/// <param name="link">The link to find a link property for.</param>
		/// <returns>The link property instance associated with the specified link property key or null if it does not exist.</returns>
		public virtual ILinkProperty FindLinkProperty(T link)
		{
			// LinkData is a struct, so every change made to this local copy must be written back
			// into the dictionary before returning.
			LinkData data;
			if (!linkData.TryGetValue(link, out data)) return null;
			
			// The property is built lazily on first lookup, so a link registered by
			// SetLinkPropertyConfigurationSettings has no property until it is found here or first
			// updated.
			if (data.LinkProperty == null)
			{
				// If we have not yet created the link property, create it and reset it to defaults.
				data.LinkProperty = new ConcreteLinkProperty();
				data.LinkProperty.Label = data.LinkPropertyConfigurationSettings.LabelText;
				data.LinkProperty.ShortLabel = data.LinkPropertyConfigurationSettings.ShortLabelText;
				data.LinkProperty.Reverse = data.LinkPropertyConfigurationSettings.Reverse;
				data.LinkProperty.SmoothAmount = data.LinkPropertyConfigurationSettings.SmoothAmount;
				data.LinkProperty.ChangeType = data.LinkPropertyConfigurationSettings.ChangeType;
				data.LinkProperty.DefaultNonRangedResult = data.LinkPropertyConfigurationSettings.DefaultNonRangedResult;
				data.LinkProperty.DefaultRangedResult = data.LinkPropertyConfigurationSettings.DefaultRangedResult;
				data.LinkProperty.SetDefault();
			}
			
			// Refreshes the value for the caller without notifying listeners, since the caller
			// receives the property directly.
			if (data.IsUpdating) Update(link, ref data, false);
			
			// We are not in a structure any longer so we need to put it back.
			linkData[link] = data;
			
			return data.LinkProperty;
		}

		/// <summary>Get or set the helper behaviour, which will be created as needed.</summary>
		private MonoBehaviour HelperBehaviour
		{
			get
			{
				// Uses the field rather than the property so that a destroyed or unset helper is
				// recreated only on demand.
				if (helperBehaviour != null) return helperBehaviour;
				
				GameObject go = new GameObject("Local Link Property Provider Helper Game Object");
				helperBehaviour = go.AddComponent<HelperBehaviour>();
				
				return helperBehaviour;
			}
			set
			{
				// Assigning replaces the helper and destroys the old helper's whole game object,
				// which also stops every coroutine running on it.
				if (helperBehaviour != null) MonoBehaviour.Destroy(helperBehaviour.gameObject);
				helperBehaviour = value;
			}
		}

		/// <summary>Set the link property configuration settings for the specified link.</summary>
		/// <param name="link">The link to set the link property configuration settings for.</param>
		/// <param name="configurationSettings">The link property configuration settings to set for the specified link.</param>
		public void SetLinkPropertyConfigurationSettings(T link, LinkPropertyConfigurationSettings configurationSettings, bool notify = true)
		{
			LinkData data;
			if (!linkData.TryGetValue(link, out data))
			{
				// New links take the provider-wide updating flag, so links added after
				// LinkPropertiesUpdating was set still follow it.
				data = new LinkData();
				
				data.LinkPropertyConfigurationSettings = configurationSettings;
				data.Link = link;
				data.IsUpdating = linkPropertiesUpdating;
				
				// If the configuration settings for this link reference a Measurement Id, we add the link to the
				// measurement links dictionary for quick acquisition during the Update.
				if (!string.IsNullOrEmpty(configurationSettings.MeasurementId))
				{
					IList<T> links;
					if (measurementLinks.TryGetValue(configurationSettings.MeasurementId, out links))
					{
						links.Add(link);
					}
					else
					{
						measurementLinks.Add(configurationSettings.MeasurementId, new List<T>() {link});
					}
				}
				
				// If the link's events are already in use, the device subscription and any
				// smoothing coroutine must be set up now rather than waiting for a use-state
				// change. The link is added first, as the coroutine stops at once for a link that
				// is not in the dictionary.
				linkData.Add(link, data);
				var events = linkPropertyProviderEvents[link];
				if (events.IsInUse) OnLinkPropertyEventsUseStateChanged(events, ref data);
				
				// We are not in a structure any longer so we need to put it back.
				linkData[link] = data;
				
				return;
			}
			
			// Check for a change of measurement id. If it has changed, we need to move this link around as appropriate.
			var currentConfigurationSettings = data.LinkPropertyConfigurationSettings;
			// Only a change of measurement id needs the link moved between measurementLinks lists
			// and its subscription adjusted; any other change just replaces the settings.
			if (currentConfigurationSettings.MeasurementId != configurationSettings.MeasurementId)
			{
				var existingConfigurationSettings = data.LinkPropertyConfigurationSettings;
			
				if (!string.IsNullOrEmpty(existingConfigurationSettings.MeasurementId))
				{
					// Try to remove this link from the existing measurement links list.
					bool unuse = true;
					var links = measurementLinks[data.LinkPropertyConfigurationSettings.MeasurementId];
					for (int i = 0; i < links.Count; ++i)
					{
						if (EqualityComparer<T>.Default.Equals(links[i], link))
						{
							// The index steps back so the link that moves into this slot is still checked.
							links.RemoveAt(i--);
							
							// When the removed link is not in use, it holds no subscription of its
							// own, so the handler must stay subscribed and the loop can stop.
							if (!linkPropertyProviderEvents[link].IsInUse)
							{
								// This link is not in use, so it holds no subscription of its own to release.
								unuse = false;
								
								// We have found the link we are looking for and removed it, no need to continue iterating.
								break;
							}
						}
						else
						{
							// There is still an extant use for this measurement.
							if (linkPropertyProviderEvents[links[i]].IsInUse) unuse = false;
						}
					}
					
					// Empty lists are dropped so OnDataChannelUpdated finds no entry for a
					// measurement with no links.
					if (links.Count == 0) measurementLinks.Remove(data.LinkPropertyConfigurationSettings.MeasurementId);
				
					if (unuse) device.ScalarDataChannelEvents[data.LinkPropertyConfigurationSettings.MeasurementId].Updated -= OnDataChannelUpdated;
					
					// No measurement Id means no data, so call it a day.
					if (string.IsNullOrEmpty(configurationSettings.MeasurementId))
					{
						// If there is a smooth amount in the situation where the measurement id is being removed, stop the
						// coroutine.
						if (data.LinkPropertyConfigurationSettings.SmoothAmount != null)
						{
							if (helperBehaviour != null)
							{
								if (data.UpdateCoroutine != null)
								{
									helperBehaviour.StopCoroutine(data.UpdateCoroutine);
								}
								else
								{
									Debug.LogWarning("data.UpdateCoroutine is null for " + link);
								}
							}
							
							// Cleared even without a helper, so a later use-state change starts a
							// fresh coroutine instead of skipping it.
							data.UpdateCoroutine = null;
						}
					}
				}
				
				// Push the new configuration settings and possibly updated link in all cases.
				data.LinkPropertyConfigurationSettings = configurationSettings;
				
				if (!string.IsNullOrEmpty(configurationSettings.MeasurementId))
				{
					// Check that the measurement Id in the new configuration settings already exists in the measurement
					// links collection. Add it if it doesn't, extend it otherwise.
					IList<T> links;
					if (measurementLinks.TryGetValue(configurationSettings.MeasurementId, out links))
					{
						links.Add(link);
					}
					else
					{
						measurementLinks.Add(configurationSettings.MeasurementId, new List<T>() {link});
					}
					
					// Re-applies the in-use logic against the new measurement so its device event
					// subscription and smoothing coroutine are set up.
					var events = linkPropertyProviderEvents[link];
					if (events.IsInUse) OnLinkPropertyEventsUseStateChanged(events, ref data);
				}
			}
			else
			{
				// Push the new configuration settings and possibly updated link in all cases here.
				data.LinkPropertyConfigurationSettings = configurationSettings;
			}
			
			// We have to do the link property check down here because otherwise there is no LinkProperty registered in the cases
			// where we are moving data around by feedback class name.
			if (data.LinkProperty == null)
			{
				// We are not in a structure any longer so we need to put it back.
				linkData[link] = data;
				
				// If we don't have the link property, there is nothing for us to do.
				return;
			}
			
			// If we are updating the link at the moment, make sure that we get the updates out to our listeners before
			// we return.
			if (data.IsUpdating) Update(link, ref data, notify);
			
			// We are not in a structure any longer so we need to put it back.
			linkData[link] = data;
		}

		/// <summary>Get events for the provider itself.</summary>
		public ILinkPropertyProviderEvents<T> Events
		{
			get { return linkPropertyProviderEvents; }
		}

		/// <summary>A data update callback for all of the connected local link property data channel events.</summary>
		/// <param name="device">The device that sent the event.</param>
		/// <param name="measurementId">The measurement Id that this event used to be registered with.</param>
		/// <param name="dataChannel">The data channel that sent the event.</param>
		private void OnDataChannelUpdated(IDevice device, string measurementId, IDataChannel dataChannel)
		{
			IList<T> links;
			// Measurements with no registered links are ignored, which also covers the window
			// after the last link was moved away.
			if (!measurementLinks.TryGetValue(measurementId, out links)) return;
			
			for (int i = 0; i < links.Count; ++i)
			{
				var data = linkData[links[i]];
				
				// If we are not updating this link, then we have to bail out for it.
				if (!data.IsUpdating) continue;
				
				// If we are smoothing this data, don't update it from the measurement updates, as we will do our updates
				// from our schedule.
				if (data.LinkPropertyConfigurationSettings.SmoothAmount != null) continue;
				
				// Each entry is copied, updated and stored back, because LinkData is a struct.
				Update(links[i], ref data, dataChannel);
				
				// We must update the link data in the dictionary as it is a structure and not a class.
				linkData[links[i]] = data;
			}
		}

		/// <summary>Event handler for when link property provider events of a particular link go into or out of use.</summary>
		/// <param name="events">The link property provider events for the specified link whose in use status has changed.</param>
		private void OnLinkPropertyEventsUseStateChanged(ConcreteLinkPropertyEvents<T> events)
		{
			LinkData data;
			if (!linkData.TryGetValue(events.Link, out data)) return;
			
			OnLinkPropertyEventsUseStateChanged(events, ref data);
			
			// We must put the LinkData structure back in the dictionary.
			linkData[events.Link] = data;
		}
		private void OnLinkPropertyEventsUseStateChanged(ConcreteLinkPropertyEvents<T> events, ref LinkData data)
		{
			// We only care about reacting to events that actually reference a measurement Id.
			if (string.IsNullOrEmpty(data.LinkPropertyConfigurationSettings.MeasurementId)) return;
			
			IList<T> links;
			if (!measurementLinks.TryGetValue(data.LinkPropertyConfigurationSettings.MeasurementId, out links))
			{
				Debug.LogWarning("no measurement link for " + events.Link);
				return;
			}
			
			if (events.IsInUse)
			{
				// Check to see if we can subscribe to the device change event as we have at least one in-use subscriber.
				bool subscribe = true;
				// Subscribes only when no other link on this measurement is already in use, so the
				// shared handler is added once per measurement rather than once per link.
				for (int i = 0; i < links.Count; ++i)
				{
					if (EqualityComparer<T>.Default.Equals(links[i], events.Link))
					{
						// We are not interested in the currently configured link.
						continue;
					}
					
					if (linkPropertyProviderEvents[links[i]].IsInUse)
					{
						subscribe = false;
						break;
					}
				}
				if (subscribe) device.ScalarDataChannelEvents[data.LinkPropertyConfigurationSettings.MeasurementId].Updated += OnDataChannelUpdated;
				
				// If this link uses smoothing, we have to activate our update logic.
				if (data.LinkPropertyConfigurationSettings.SmoothAmount != null)
				{
					// The null check keeps a second coroutine from starting when the link goes
					// into use again while one is running.
					if (data.UpdateCoroutine == null)
					{
						data.UpdateCoroutine = UpdateCoroutine(events.Link);
						HelperBehaviour.StartCoroutine(data.UpdateCoroutine);
						// The coroutine's first tick runs at once and may have stored a new property.
						data.LinkProperty = linkData[events.Link].LinkProperty;
					}
				}
			}
			else
			{
				// Check to see if we can unsubscribe to the device change event as we have no in-use subscribers.
				bool unsubscribe = true;
				// Mirrors the subscribe check: the shared handler is removed only when this was
				// the last in-use link on the measurement.
				for (int i = 0; i < links.Count; ++i)
				{
					if (EqualityComparer<T>.Default.Equals(links[i], events.Link))
					{
						// We are not interested in the currently configured link.
						continue;
					}
					
					if (linkPropertyProviderEvents[links[i]].IsInUse)
					{
						unsubscribe = false;
						break;
					}
				}
				
				if (unsubscribe) device.ScalarDataChannelEvents[data.LinkPropertyConfigurationSettings.MeasurementId].Updated -= OnDataChannelUpdated;
				
				// Make sure to set the link property to defaults to be safe, there should be one associated with the link
				// as it is a prerequisite of being in use.
				if (data.LinkProperty != null) data.LinkProperty.SetDefault();
				
				// If this link uses smoothing, we have to break out of the update coroutine for it.
				if (data.LinkPropertyConfigurationSettings.SmoothAmount != null)
				{
					if (helperBehaviour != null)
					{
						if (data.UpdateCoroutine != null)
						{
							helperBehaviour.StopCoroutine(data.UpdateCoroutine);
						}
						else
						{
							Debug.LogWarning("data.UpdateCoroutine is null for " + events.Link);
						}
					}
					
					data.UpdateCoroutine = null;
				}
			}
		}

		/// <summary>Event handler for when link property provider events go into or out of use.</summary>
		/// <param name="events">The link property provider events whose in use status has changed.</param>
		private void OnLinkPropertyProviderEventsUseStateChanged(ConcreteLinkPropertyProviderEvents<T> events)
		{
			// Dispose if we need to the Helper behavior if we no longer have any active link events.
			if (!events.IsInUse) HelperBehaviour = null;
		}

		/// <summary>Coroutine that updates a link ever 30 milliseconds as long as it is in the dictionary and updating.</summary>
		private IEnumerator UpdateCoroutine(T key)
		{
			// Runs until the link is removed from linkData; pausing updates only idles the loop,
			// polling every 0.03 seconds, about 33 times a second.
			while (true)
			{
				LinkData data;
				if (!linkData.TryGetValue(key, out data)) yield break;
				
				// If we arn't updating this link, keep on looping but don't waste time doing anything.
				if (!data.IsUpdating)
				{
					yield return new WaitForSeconds(0.03f);
					continue;
				}
				
				// Reads the channel directly instead of waiting for its event, which spaces
				// smoothed updates evenly.
				Update(key, ref data);
				
				// We are not in a structure any longer so we need to put it back.
				linkData[key] = data;
				
				yield return new WaitForSeconds(0.03f);
			}
		}

		/// <summary>Update the specified link.</summary>
		private void Update(T key, ref LinkData data, bool notify = true)
		{
			// No measurement Id means no data, so call it a day.
			if (string.IsNullOrEmpty(data.LinkPropertyConfigurationSettings.MeasurementId)) return;
			
			// Get the data channel from the device.
			var ch = device.GetDataChannel(data.LinkPropertyConfigurationSettings.MeasurementId);
			
			Update(key, ref data, ch, notify);
		}

		/// <summary>Update the specified link with the from the specified data channel.</summary>
		/// <param name="key">The key value indicating which link to update.</param>
		/// <param name="data">The internal data structure containing a reference to the LinkProperty.</param>
		/// <param name="ch">The data channel to use as a source for the link update.</param>
		/// <param name="notify">True if an update notification should be sent to interested parties, false otherwise.</param>
		protected virtual void Update(T key, ref LinkData data, IDataChannel ch, bool notify = true)
		{
			// A missing channel, missing data or empty id clears the result and data so consumers
			// never show stale readings.
			if (ch == null || ch.Data == null || string.IsNullOrEmpty(data.LinkPropertyConfigurationSettings.MeasurementId))
			{
				// No measurement Id means no data, so call it a day.
				if (data.LinkProperty != null)
				{
					data.LinkProperty.NonRangedResult = null;
					data.LinkProperty.Data = null;
					
					if (notify) linkPropertyProviderEvents[key].InvokeUpdate(data.LinkProperty, LinkPropertyUpdateFlags.Data | LinkPropertyUpdateFlags.Result);
				}
				
				return;
			}
			
			// Get the measurement we might need to update our link property with.
			var measurement = measurementRegistry.FindMeasurement(data.LinkPropertyConfigurationSettings.MeasurementId);
			// An unregistered measurement is treated as no data, the same as a missing channel.
			if (measurement == null)
			{
				if (data.LinkProperty != null)
				{
					data.LinkProperty.NonRangedResult = null;
					data.LinkProperty.Data = null;
					if (notify) linkPropertyProviderEvents[key].InvokeUpdate(data.LinkProperty, LinkPropertyUpdateFlags.Data | LinkPropertyUpdateFlags.Result);
				}
				
				return;
			}
			
			// Also built here because an update can arrive before FindLinkProperty has ever been
			// called for this link.
			if (data.LinkProperty == null)
			{
				data.LinkProperty = new ConcreteLinkProperty();
				data.LinkProperty.Label = data.LinkPropertyConfigurationSettings.LabelText;
				data.LinkProperty.ShortLabel = data.LinkPropertyConfigurationSettings.ShortLabelText;
				data.LinkProperty.Reverse = data.LinkPropertyConfigurationSettings.Reverse;
				data.LinkProperty.SmoothAmount = data.LinkPropertyConfigurationSettings.SmoothAmount;
				data.LinkProperty.ChangeType = data.LinkPropertyConfigurationSettings.ChangeType;
				data.LinkProperty.DefaultNonRangedResult = data.LinkPropertyConfigurationSettings.DefaultNonRangedResult;
				data.LinkProperty.DefaultRangedResult = data.LinkPropertyConfigurationSettings.DefaultRangedResult;
				data.LinkProperty.SetDefault();
			}
			
			// Update the data string value from either the configuration settings or the default.
			if (data.LinkPropertyConfigurationSettings.DataFormatter == null)
			{
				data.LinkProperty.Data = ch.Data.Value.ToString();
			}
			else
			{
				data.LinkProperty.Data = data.LinkPropertyConfigurationSettings.DataFormatter(ch.Data.Value);
			}
			
			// With no range, Low and High keep their previous or default values; a reversed range
			// swaps them so High holds Min, for example a 0 to 100 range gives Low 100 and High 0.
			if (measurement.Range.Type != Math.RangeType.Empty)
			{
				if (!measurement.ReverseRange)
				{
					data.LinkProperty.Low = measurement.Range.Min;
					data.LinkProperty.High = measurement.Range.Max;
				}
				else
				{
					data.LinkProperty.Low = measurement.Range.Max;
					data.LinkProperty.High = measurement.Range.Min;
				}
			}
			
			data.LinkProperty.NonRangedResult = ch.Data.Value;
			
			// Send out notifications to link property consumers in whatever order these properties were updated in.
			if (notify) linkPropertyProviderEvents[key].InvokeUpdate(data.LinkProperty, LinkPropertyUpdateFlags.Data | LinkPropertyUpdateFlags.Result);
		}

		/// <summary>Perform an immediate update of all links that we are currently updating.</summary>
		public void Update()
		{
			// Cast the collection to a list of links that we can iterate on.
			IList<T> links = new List<T>(linkData.Keys);
			
			foreach (var key in links)
			{
				var data = linkData[key];
				
				// If we arn't updating this link, keep on looping but don't waste time doing anything.
				if (!data.IsUpdating) continue;
				
				Update(key, ref data);
				
				// We are not in a structure any longer so we need to put it back.
				linkData[key] = data;
			}
		}

		/// <summary>Clears link properties to be near-empty.</summary>
		public void ClearLinkProperties()
		{
			// Cast the collection to a list of events that we can iterate upon.
			IList<T> keys = new List<T>(linkData.Keys);
			
			foreach (var key in keys)
			{
				var data = linkData[key];
				
				if (data.LinkProperty == null) continue;
				
				// Only the result is cleared; Data keeps its last string, yet listeners are still
				// told both changed.
				data.LinkProperty.NonRangedResult = null;
				
				linkPropertyProviderEvents[key].InvokeUpdate(data.LinkProperty, LinkPropertyUpdateFlags.Data | LinkPropertyUpdateFlags.Result);
			}
		}

		/// <summary>Reset the non-ranged results to default on all of the link properties.</summary>
		public void SetLinkPropertiesToDefaultResults(bool notify)
		{
			// Cast the collection to a list of events that we can iterate on.
			IList<T> keys = new List<T>(linkData.Keys);
			
			foreach (var key in keys)
			{
				var data = linkData[key];
				
				if (data.LinkProperty == null) continue;
				
				// SetDefault works on the shared property object, so nothing needs to be written
				// back into linkData.
				data.LinkProperty.SetDefault();
				
				if (notify) linkPropertyProviderEvents[key].InvokeUpdate(data.LinkProperty, LinkPropertyUpdateFlags.Data | LinkPropertyUpdateFlags.Result);
			}
		}

		#region Concrete local link property provider fields.

		/// <summary>
		/// A value type: any method that changes a copy must store it back into linkData or the
		/// change is lost.
		/// </summary>
		protected struct LinkData
		{
			public ConcreteLinkProperty LinkProperty {get;set;}
			public LinkPropertyConfigurationSettings LinkPropertyConfigurationSettings {get;set;}
			public T Link {get;set;}
			public bool IsUpdating {get;set;}
			public IEnumerator UpdateCoroutine {get;set;}
		}

		private readonly IDevice device;

		private readonly IMeasurementRegistry measurementRegistry;

		private readonly IDictionary<T, LinkData> linkData;

		/// <summary>
		/// Maps a measurement id to every link reading it, so one device event can update all of
		/// them.
		/// </summary>
		private readonly IDictionary<string, IList<T>> measurementLinks;

		private MonoBehaviour helperBehaviour;

		private bool linkPropertiesUpdating;

		#endregion Concrete local link property provider fields.
		
		#region Events implementation.

		/// <summary>The events associated with this local link property provider.</summary>
		protected readonly ConcreteLinkPropertyProviderEvents<T> linkPropertyProviderEvents;
		
		/// <summary>A class that exposes methods to update link update state through the indexer interface that accepts links.</summary>
		public class IsUpdating
		{
			private ConcreteLinkPropertyProvider<T> parent;
			
			public IsUpdating(ConcreteLinkPropertyProvider<T> parent)
			{
				this.parent = parent;
			}
			
			public bool this[T link]
			{
				get
				{
					LinkData linkData;
					if (!parent.linkData.TryGetValue(link, out linkData))
					{
						Debug.LogWarning("link not registered " + link);
						return false;
					}
					return linkData.IsUpdating;
				}
				set
				{
					LinkData linkData;
					if (!parent.linkData.TryGetValue(link, out linkData))
					{
						Debug.LogWarning("link not registered " + link);
						return;
					}
					
					// No need to do anything if we don't need to change anything.
					if (linkData.IsUpdating == value) return;
					
					// Change the value in the structure.
					linkData.IsUpdating = value;
					
					// Do a first update if we just started updating the link.
					if (linkData.IsUpdating)
					{
						// Notifies listeners at once rather than waiting for the next channel
						// event or coroutine tick.
						parent.Update(link, ref linkData);
					}
					
					// Update the dictionary to be safe.
					parent.linkData[link] = linkData;
				}
			}
		}
		
		private IsUpdating isUpdatingInstance;
		
		public bool LinkPropertiesUpdating
		{
			set
			{
				linkPropertiesUpdating = value;
				
				// Cast the collection to a list of keys that we can iterate upon.
				IList<T> keys = new List<T>(linkData.Keys);
				
				// Applies the flag to every existing link through the indexer, so each link that
				// starts updating gets an immediate first update.
				foreach (var key in keys) IsLinkPropertyUpdating[key] = value;
			}
		}
		
		/// <summary>Get an invokable object that can update the in-use status of a link property.</summary>
		public ConcreteLinkPropertyProvider<T>.IsUpdating IsLinkPropertyUpdating
		{
			get
			{
				if (isUpdatingInstance == null) isUpdatingInstance = new IsUpdating(this);
				
				return isUpdatingInstance;
			}
		}
		
		#endregion Events implementation.
	}
}
