/*
 * Gets a Windows push notification channel for the app and records its URI in CRM as a
 * fsapp_clientchannel record. SetupChannel opens the channel and then calls NotifyCrm. NotifyCrm
 * compares the channel URI with the one kept in local settings under "WnsChannel": with none
 * stored it creates a record, and with a different one stored it updates the current user's active
 * records that still hold the old URI. The static Channel must be set before NotifyCrm runs,
 * because NotifyCrm reads Channel.Uri. Failures in either method are shown in a message dialog and
 * are not rethrown.
 */
using System;
using Entity = Microsoft.Xrm.Sdk.Entity;
using System.Threading.Tasks;
using Windows.Networking.PushNotifications;
using Windows.UI.Popups;
using System.Runtime.CompilerServices;
using Windows.Storage;
using CRMField.Win8App.Common;
using CrmField.Win8App.Data;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace CrmField.Win8App.Common {
    public class WnsChannelManager{
        /// <summary>
        /// Shared by both methods and null until SetupChannel succeeds.
        /// </summary>
        public static Windows.Networking.PushNotifications.PushNotificationChannel Channel {get;set;}
        
        public static async Task SetupChannel(){
            // When offline it returns before the channel request, so Channel keeps whatever value
            // it had.
            if(!App.IsInternetAvailable()) return;

            try{
                Channel = await Windows.Networking.PushNotifications.PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync();
                await WnsChannelManager.NotifyCrm();
            }catch(Exception ex){
                var msg = new MessageDialog(string.Format("Could not create WNS channel & notify CRM of the WNS Channel. \n{0}", ex.Message));
                // The dialog is not awaited, so SetupChannel completes while the dialog may still
                // be open.
                msg.ShowAsync();
            }
            
        }

        public static async Task NotifyCrm(){
            try{
                // Returns quietly without saving anything, so a later call starts the comparison
                // over.
                if(!CrmContextManager.IsValid()) return;
                
                var localChannel = Windows.Storage.ApplicationData.Current.LocalSettings.Values["WnsChannel"] as string;
                // A missing or empty setting means this device has not registered yet, so a new
                // record is created.
                if(string.IsNullOrEmpty(localChannel)){
                    var channel = new Entity("fsapp_clientchannel");
                    channel["fsapp_uri"] = WnsChannelManager.Channel.Uri;
                    var req = new CreateRequest(){ Target = channel };
                    var service = await CrmContextManager.GetConnectionAsync();
                    await service.ExecuteAsync<CreateRequest, CreateResponse>(req);
                    // Saved only after the create succeeds, so a failed create leaves the setting
                    // empty and the next run creates again.
                    Windows.Storage.ApplicationData.Current.LocalSettings.Values["WnsChannel"] = WnsChannelManager.Channel.Uri;
                }else{
                    // An unchanged URI needs no call to CRM.
                    if (WnsChannelManager.Channel.Uri != localChannel){
                        var service = await CrmContextManager.GetConnectionAsync();
                        // Returns only active records (statecode 0) owned by the calling user.
                        var query = new FetchExpression(@"<fetch version='1.0' output-format='xml-platform' mapping='logical' distinct='false'>
                                                                  <entity name='fsapp_clientchannel'>
                                                                    <attribute name='fsapp_clientchannelid' />
                                                                    <attribute name='fsapp_uri' />
                                                                    <attribute name='createdon' />
                                                                    <order attribute='fsapp_uri' descending='false' />
                                                                    <filter type='and'>
                                                                      <condition attribute='statecode' operator='eq' value='0' />
                                                                      <condition attribute='ownerid' operator='eq-userid' />
                                                                    </filter>
                                                                  </entity>
                                                                </fetch>");
                        var channels = await service.RetrieveMultipleAsync<fsapp_clientchannel>(query);
                        var repointed = false;
                        foreach(var ch in channels){
                            // Every record with the old URI is repointed, so duplicates all get
                            // the new URI.
                            if(ch.fsapp_uri == localChannel){
                                var channel = new Entity("fsapp_clientchannel");
                                channel.Attributes["fsapp_uri"] = WnsChannelManager.Channel.Uri;
                                channel.Id = ch.fsapp_clientchannelId.Value;
                                await service.UpdateAsync(channel);
                                repointed = true;
                            }
                        }
                        // Stored only after all updates finish, so if any update throws the old
                        // URI stays local and the next run retries the whole set. When no active
                        // record held the old URI, the setting is cleared instead and this device
                        // registers anew, as on its first run.
                        Windows.Storage.ApplicationData.Current.LocalSettings.Values["WnsChannel"] = repointed ? WnsChannelManager.Channel.Uri : null;
                        // The setting was just cleared, so this call takes the create branch,
                        // which never recurses.
                        if(!repointed) await WnsChannelManager.NotifyCrm();
                    }
                }
            }catch(Exception ex){
                // The recursive call has its own try/catch, so a failure there shows its own
                // dialog and does not reach this one.
                var msg = new MessageDialog(string.Format("Could not notify CRM of the WNS Channel. \n{0}", ex.Message));
                msg.ShowAsync();
            }

        }
    }
}
