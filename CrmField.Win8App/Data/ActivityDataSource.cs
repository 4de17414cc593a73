/*
 * Loads the current user's CRM service appointments and groups them by scheduled day, either from
 * a serialized local file or from the organization service, and keeps the result in the static
 * CurrentDataSource. MarkComplete and ReSchedule only change appointments locally and flag them
 * dirty. SyncWithService later pushes each dirty appointment to the server, reloads everything and
 * rewrites the file. Both reading and writing use DataContractSerializer with object references
 * preserved, so appointments and the groups that point back at them round-trip as one graph.
 * CurrentDataSource stays null until LoadFromFileOrService has completed.
 */
using CRMField.Win8App.Common;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace CrmField.Win8App.Data
{
    [DataContract]
    public class ActivityDataSource : CrmField.Win8App.Common.BindableBase
    {
        [IgnoreDataMember]
        public static ActivityDataSource CurrentDataSource { get; private set; }
        /// <summary>
        /// Prefers the local file: when it can be opened, it is deserialized and the service is not
        /// contacted. Otherwise appointments are fetched and then saved under the same file name. A
        /// read or deserialization failure is wrapped in ActivityDataSourceException rather than
        /// falling back to the service, so an unreadable file is not replaced.
        /// </summary>
        public static async Task LoadFromFileOrService(string fileName)
        {
            StorageFile dsFile = null;
            try
            {
                // A missing file raises FileNotFoundException, which is swallowed so dsFile stays
                // null and the service branch runs instead.
                dsFile = await ApplicationData.Current.LocalFolder.GetFileAsync(fileName);
            }
            catch (FileNotFoundException)
            {

            }

            if (dsFile != null)
            {
                try
                {
                    ActivityDataSource ads = null;
                    using (IInputStream dsStream = await dsFile.OpenSequentialReadAsync())
                    {
                        // These settings must match SaveToFile, because the saved graph uses
                        // reference ids for appointments that appear both in a group's Items and
                        // behind their Group back-pointer.
                        var serializer = new DataContractSerializer(typeof(ActivityDataSource), new DataContractSerializerSettings
                        {
                            PreserveObjectReferences = true
                        });
                        ads = (ActivityDataSource)serializer.ReadObject(dsStream.AsStreamForRead());
                    }
                    CurrentDataSource = ads;
                    return;
                }
                catch (Exception e)
                {
                    throw new ActivityDataSourceException("File Load Error",e);
                }
            }
            else
            {
                ActivityDataSource ads = null;
                try
                {
                    // Storing fileName here is what lets the SaveToFile call below write back to
                    // the same file.
                    ads = new ActivityDataSource(fileName);

                    var OrgService = await CrmContextManager.GetConnectionAsync();

                    await ads.LoadFromService(OrgService);


                }
                catch (Exception e)
                {
                    // A connection or fetch failure leaves CurrentDataSource as it was.
                    throw new ActivityDataSourceException("Could not retrieve from service", e);
                }
                // The save is awaited, so its failure reaches the caller and no later save
                // overlaps it; the loaded appointments are kept either way.
                try
                {
                    await ads.SaveToFile();
                }
                finally
                {
                    CurrentDataSource = ads;
                }
            }
        }

        [DataMember]
        public string LocalFileName { get; private set; }

        /// <summary>
        /// Created on first access, so callers never see a null collection, however the instance
        /// was built.
        /// </summary>
        ObservableCollection<ActivityDataGroup> _allGroups;
        [DataMember]
        public ObservableCollection<ActivityDataGroup> AllGroups
        {
            get 
            {
                if (this._allGroups == null)
                {
                    this._allGroups = new ObservableCollection<ActivityDataGroup>();

                }
                return this._allGroups;
            }
        }

        private DateTime _lastSync;
        [DataMember]
        public DateTime LastSync
        {
            get { return _lastSync; }
            // The property name is passed as a string to SetProperty, so it has to be kept in step
            // if the property is renamed.
            set { this.SetProperty(ref _lastSync, value, "LastSync"); }
        }
        public IEnumerable<ActivityDataGroup> Groups
        {
            get { return this.AllGroups; }
        }

        /// <summary>
        /// Matches on exact DateTime equality, so callers must pass a midnight date, as
        /// AddItemToGroup does. Returns null both when no group matches and when more than one
        /// does.
        /// </summary>
        public ActivityDataGroup GetGroup(DateTime uniqueId)
        {
            // Simple linear search is acceptable for small data sets
            var matches = this.AllGroups.Where((group) => group.Date.Equals(uniqueId));
            if (matches.Count() == 1) return matches.First();
            return null;
        }
        /// <summary>
        /// Searches the items of every group. Returns null when the id is absent or occurs more
        /// than once.
        /// </summary>
        public ServiceAppointment GetItem(Guid uniqueId)
        {
            // Simple linear search is acceptable for small data sets
            var matches = this.AllGroups.SelectMany(group => group.Items).Where((item) => item.ActivityId.Equals(uniqueId));
            if (matches.Count() == 1) return matches.First();
            return null;
        }

        private ActivityDataSource()
        {
        }
        private ActivityDataSource(string fileName)
            :this()
        {
            this.LocalFileName = fileName;
        }
        private ActivityDataSource(IEnumerable<ServiceAppointment> appointments, string fileName)
            :this(fileName)
        {
            this.Initialise(appointments);
        }

        private async Task LoadFromService(OrganizationServiceProxy orgService)
        {
            // Asks for service appointments with statecode 0 or 3 on which the current user is a
            // party with participation type 9 or 10, sorted by scheduled start. distinct='true'
            // keeps one row per appointment even when the user matches several party rows. The
            // ascending order means Initialise creates groups in date order.
            FetchExpression Fetch = new FetchExpression(
                    @"<fetch version='1.0' output-format='xml-platform' mapping='logical' distinct='true'>
                                    <entity name='serviceappointment'>
                                    <attribute name='subject' />
                                    <attribute name='customers' />
                                    <attribute name='serviceid' />
                                    <attribute name='scheduledstart' />
                                    <attribute name='activityid' />
                                    <attribute name='location' />
                                    <order attribute='scheduledstart' descending='false' />
                                    <filter type='and'>
                                        <condition attribute='statecode' operator='in'>
                                        <value>0</value>
                                        <value>3</value>
                                        </condition>
                                    </filter>
                                    <link-entity name='activityparty' from='activityid' to='activityid' alias='ab'>
                                        <filter type='and'>
                                        <condition attribute='partyid' operator='eq-userid' />
                                        <condition attribute='participationtypemask' operator='in'>
                                            <value>10</value>
                                            <value>9</value>
                                        </condition>
                                        </filter>
                                    </link-entity>
                                    </entity>
                                </fetch>");
            ObservableCollection<ServiceAppointment> Retrieved = await orgService.RetrieveMultipleAsync<ServiceAppointment>(Fetch);

            this.Initialise(Retrieved);
            // Records the local clock time, set only after the fetch succeeded.
            this.LastSync = DateTime.Now;
        }

        private void Initialise(IEnumerable<ServiceAppointment> appointments)
        {
            // Clearing first makes a reload replace rather than merge, so unpushed local edits are
            // lost unless they are sent first, as SyncWithService does.
            this.AllGroups.Clear();

            foreach (var appointment in appointments)
            {
                // An appointment with no start is given the current time so that it falls into
                // today's group. This changes only the local object.
                if (!appointment.ScheduledStart.HasValue) appointment.ScheduledStart = DateTime.Now;
                this.AddItemToGroup(appointment);
            }
        }
        private void AddItemToGroup(ServiceAppointment item)
        {
            // Detaching from the old group is what lets ReSchedule move an item. A group emptied
            // this way stays in AllGroups.
            if (item.Group != null)
                item.Group.Items.Remove(item);

            // Items starting at 09:30 and at 16:00 on the same day both map to that day's midnight
            // key and share one group. Only the first of them creates it.
            var GroupForThisDate = this.GetGroup(item.ScheduledStart.Value.Date);

            if (GroupForThisDate == null)
            {
                GroupForThisDate = new ActivityDataGroup(item.ScheduledStart.Value.Date);
                this.AllGroups.Add(GroupForThisDate);
            }

            item.Group = GroupForThisDate;
            GroupForThisDate.Items.Add(item);

        }

        /// <summary>
        /// Dirty appointments are pushed one at a time, and then the data is reloaded and saved. If
        /// a server call throws, the loop stops and no reload or save happens. Appointments already
        /// pushed stay flagged dirty in memory and would be sent again on the next sync. orgService
        /// is used only for the reload, because the push helpers open their own connections.
        /// </summary>
        public async Task SyncWithService()
        {
            var orgService = await CrmContextManager.GetConnectionAsync();

            //Process dirty Appointments
            foreach (var appointment in AllGroups.SelectMany(group => group.Items).Where(item => item.IsDirty))
            {
                // Only MarkComplete sets status 8, so any other dirty appointment, including one
                // with no status (the fetch does not ask for it), is treated as a moved date.
                if (appointment.StatusCode != null && appointment.StatusCode.Value == 8)
                    await MarkCompleteOnService(appointment);
                else
                    await ReScheduleOnService(appointment);
            }

            //Clear & Retrieve all appointments
            await this.LoadFromService(orgService);

            //Save to file
            await this.SaveToFile();
        }

        /// <summary>
        /// Builds a separate instance and makes it CurrentDataSource without saving it. The
        /// instance this is called on is left unchanged.
        /// </summary>
        private async Task LoadFromService(string fileName)
        {
            var dataSource = new ActivityDataSource(fileName);
            var orgService = await CrmContextManager.GetConnectionAsync();
            await dataSource.LoadFromService(orgService);
            CurrentDataSource = dataSource;
        }

        public async Task SaveToFile()
        {
            try
            {
                // Serializing into memory first means the existing file is only replaced after
                // serialization has succeeded.
                MemoryStream dsStream = new MemoryStream();
                var serializer = new DataContractSerializer(typeof(ActivityDataSource),new DataContractSerializerSettings
                {
                    PreserveObjectReferences = true
                });
                serializer.WriteObject(dsStream, this);

                var localFolder = ApplicationData.Current.LocalFolder;
                var dataFile = await localFolder.CreateFileAsync(
                        this.LocalFileName, CreationCollisionOption.ReplaceExisting);
                using (var outStream = await dataFile.OpenStreamForWriteAsync())
                {
                    // WriteObject leaves the position at the end, so without this rewind
                    // CopyToAsync would copy nothing.
                    dsStream.Seek(0, SeekOrigin.Begin);
                    await dsStream.CopyToAsync(outStream);
                    await outStream.FlushAsync();
                }

            }
            catch (Exception e)
            {
                // Callers see every save failure as ActivityDataSourceException, with the cause
                // kept as the inner exception.
                throw new ActivityDataSourceException("Failed to Save File", e);
            }
        }

        //Commit the completing of an appointment locally
        public void MarkComplete(ServiceAppointment appointment)
        {
            // Status 8 is the marker that SyncWithService checks to choose MarkCompleteOnService.
            // The appointment stays in its group until the next reload.
            appointment.StatusCode = new OptionSetValue(8);
            appointment.IsDirty = true;
        }

        //Commit the rescheduling of an appointment locally
        public void ReSchedule(ServiceAppointment appointment, DateTime newdate)
        {
            // The time is set before regrouping, so AddItemToGroup sees the new date and moves the
            // item.
            appointment.ScheduledStart = newdate;
            appointment.IsDirty = true;
            this.AddItemToGroup(appointment);
        }

        private async Task MarkCompleteOnService(ServiceAppointment appointment)
        {
            //Use setState method as the appointment being completley complete in CRM
            if (appointment.ActivityId != null)
            {
                var OrgService = await CrmContextManager.GetConnectionAsync();

                // The Closed state with status 8 closes the appointment on the server, matching
                // the status that MarkComplete set locally.
                SetStateRequest updateState = new SetStateRequest
                {
                    EntityMoniker = new EntityReference("serviceappointment", appointment.ActivityId.Value),
                    State = new OptionSetValue((int)ServiceAppointmentState.Closed),
                    Status = new OptionSetValue(8)
                };
                await OrgService.ExecuteAsync<SetStateRequest, SetStateResponse>(updateState);

            }
        }
        private async Task ReScheduleOnService(ServiceAppointment appointment)
        {
            if (appointment.ActivityId != null)
            {
                var OrgService = await CrmContextManager.GetConnectionAsync();

                //re-schedule on service
                RescheduleRequest Request = new RescheduleRequest();
                // The whole appointment entity is sent as the target, carrying its new
                // ScheduledStart.
                Request.Target = appointment;
                await OrgService.ExecuteAsync<RescheduleRequest, RescheduleResponse>(Request);


            }
        }

    }
}
