namespace Microsoft.Xrm.Sdk {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class OrganizationServiceClient : System.ServiceModel.ClientBase<IOrganizationService>, IOrganizationService {
        
        private System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate onBeginCreateDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate onEndCreateDelegate;
        
        private System.Threading.SendOrPostCallback onCreateCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate onBeginRetrieveDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate onEndRetrieveDelegate;
        
        private System.Threading.SendOrPostCallback onRetrieveCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate onBeginUpdateDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate onEndUpdateDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate onBeginDeleteDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate onEndDeleteDelegate;
        
        private System.Threading.SendOrPostCallback onDeleteCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate onBeginExecuteDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate onEndExecuteDelegate;
        
        private System.Threading.SendOrPostCallback onExecuteCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate onBeginAssociateDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate onEndAssociateDelegate;
        
        private System.Threading.SendOrPostCallback onAssociateCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate onBeginDisassociateDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate onEndDisassociateDelegate;
        
        private System.Threading.SendOrPostCallback onDisassociateCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate onBeginRetrieveMultipleDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate onEndRetrieveMultipleDelegate;
        
        private System.Threading.SendOrPostCallback onRetrieveMultipleCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public event System.EventHandler<CreateCompletedEventArgs> CreateCompleted;

        public event System.EventHandler<RetrieveCompletedEventArgs> RetrieveCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UpdateCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> DeleteCompleted;

        public event System.EventHandler<ExecuteCompletedEventArgs> ExecuteCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> AssociateCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> DisassociateCompleted;

        public event System.EventHandler<RetrieveMultipleCompletedEventArgs> RetrieveMultipleCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
    
        public OrganizationServiceClient() {
        }
    
        public OrganizationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public System.Net.CookieContainer CookieContainer {
               get {
                   System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                   if ((httpCookieContainerManager != null)) {
                return httpCookieContainerManager.CookieContainer;
            }
            else {
                return null;
            }
        }
        set {
                    System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                    if ((httpCookieContainerManager != null)) {
                        httpCookieContainerManager.CookieContainer = value;
                    }
                    else {
                        throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an " +
                                "HttpCookieContainerBindingElement.");
                    }
                }
            }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IOrganizationService.BeginCreate(Entity entity, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCreate(entity, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Guid IOrganizationService.EndCreate(System.IAsyncResult result) {
            return base.Channel.EndCreate(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IOrganizationService.BeginRetrieve(string entityName, System.Guid id, Microsoft.Xrm.Sdk.Query.ColumnSet columnSet, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRetrieve(entityName, id, columnSet, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Entity IOrganizationService.EndRetrieve(System.IAsyncResult result) {
            return base.Channel.EndRetrieve(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IOrganizationService.BeginUpdate(Entity entity, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdate(entity, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void IOrganizationService.EndUpdate(System.IAsyncResult result) {
            base.Channel.EndUpdate(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IOrganizationService.BeginDelete(string entityName, System.Guid id, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDelete(entityName, id, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void IOrganizationService.EndDelete(System.IAsyncResult result) {
            base.Channel.EndDelete(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IOrganizationService.BeginExecute(OrganizationRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginExecute(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OrganizationResponse IOrganizationService.EndExecute(System.IAsyncResult result) {
            return base.Channel.EndExecute(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IOrganizationService.BeginAssociate(string entityName, System.Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAssociate(entityName, entityId, relationship, relatedEntities, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void IOrganizationService.EndAssociate(System.IAsyncResult result) {
            base.Channel.EndAssociate(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IOrganizationService.BeginDisassociate(string entityName, System.Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDisassociate(entityName, entityId, relationship, relatedEntities, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void IOrganizationService.EndDisassociate(System.IAsyncResult result) {
            base.Channel.EndDisassociate(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IOrganizationService.BeginRetrieveMultiple(Microsoft.Xrm.Sdk.Query.QueryBase query, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRetrieveMultiple(query, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EntityCollection IOrganizationService.EndRetrieveMultiple(System.IAsyncResult result) {
            return base.Channel.EndRetrieveMultiple(result);
        }
        
        private System.IAsyncResult OnBeginCreate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Entity entity = ((Entity)(inValues[0]));
            return ((IOrganizationService)(this)).BeginCreate(entity, callback, asyncState);
        }
        
        private object[] OnEndCreate(System.IAsyncResult result) {
            System.Guid retVal = ((IOrganizationService)(this)).EndCreate(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCreateCompleted(object state) {
            if ((this.CreateCompleted != null)) {
                System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs)(state));
                this.CreateCompleted(this, new CreateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CreateAsync(Entity entity) {
            this.CreateAsync(entity, null);
        }
        
        public void CreateAsync(Entity entity, object userState) {
            if ((this.onBeginCreateDelegate == null)) {
                this.onBeginCreateDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate(this.OnBeginCreate);
            }
            if ((this.onEndCreateDelegate == null)) {
                this.onEndCreateDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate(this.OnEndCreate);
            }
            if ((this.onCreateCompletedDelegate == null)) {
                this.onCreateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCreateCompleted);
            }
            base.InvokeAsync(this.onBeginCreateDelegate, new object[] {
                        entity}, this.onEndCreateDelegate, this.onCreateCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginRetrieve(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string entityName = ((string)(inValues[0]));
            System.Guid id = ((System.Guid)(inValues[1]));
            Microsoft.Xrm.Sdk.Query.ColumnSet columnSet = ((Microsoft.Xrm.Sdk.Query.ColumnSet)(inValues[2]));
            return ((IOrganizationService)(this)).BeginRetrieve(entityName, id, columnSet, callback, asyncState);
        }
        
        private object[] OnEndRetrieve(System.IAsyncResult result) {
            Entity retVal = ((IOrganizationService)(this)).EndRetrieve(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRetrieveCompleted(object state) {
            if ((this.RetrieveCompleted != null)) {
                System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs)(state));
                this.RetrieveCompleted(this, new RetrieveCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RetrieveAsync(string entityName, System.Guid id, Microsoft.Xrm.Sdk.Query.ColumnSet columnSet) {
            this.RetrieveAsync(entityName, id, columnSet, null);
        }
        
        public void RetrieveAsync(string entityName, System.Guid id, Microsoft.Xrm.Sdk.Query.ColumnSet columnSet, object userState) {
            if ((this.onBeginRetrieveDelegate == null)) {
                this.onBeginRetrieveDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate(this.OnBeginRetrieve);
            }
            if ((this.onEndRetrieveDelegate == null)) {
                this.onEndRetrieveDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate(this.OnEndRetrieve);
            }
            if ((this.onRetrieveCompletedDelegate == null)) {
                this.onRetrieveCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRetrieveCompleted);
            }
            base.InvokeAsync(this.onBeginRetrieveDelegate, new object[] {
                        entityName,
                        id,
                        columnSet}, this.onEndRetrieveDelegate, this.onRetrieveCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginUpdate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Entity entity = ((Entity)(inValues[0]));
            return ((IOrganizationService)(this)).BeginUpdate(entity, callback, asyncState);
        }
        
        private object[] OnEndUpdate(System.IAsyncResult result) {
            ((IOrganizationService)(this)).EndUpdate(result);
            return null;
        }
        
        private void OnUpdateCompleted(object state) {
            if ((this.UpdateCompleted != null)) {
                System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateAsync(Entity entity) {
            this.UpdateAsync(entity, null);
        }
        
        public void UpdateAsync(Entity entity, object userState) {
            if ((this.onBeginUpdateDelegate == null)) {
                this.onBeginUpdateDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate(this.OnBeginUpdate);
            }
            if ((this.onEndUpdateDelegate == null)) {
                this.onEndUpdateDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate(this.OnEndUpdate);
            }
            if ((this.onUpdateCompletedDelegate == null)) {
                this.onUpdateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateDelegate, new object[] {
                        entity}, this.onEndUpdateDelegate, this.onUpdateCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginDelete(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string entityName = ((string)(inValues[0]));
            System.Guid id = ((System.Guid)(inValues[1]));
            return ((IOrganizationService)(this)).BeginDelete(entityName, id, callback, asyncState);
        }
        
        private object[] OnEndDelete(System.IAsyncResult result) {
            ((IOrganizationService)(this)).EndDelete(result);
            return null;
        }
        
        private void OnDeleteCompleted(object state) {
            if ((this.DeleteCompleted != null)) {
                System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs)(state));
                this.DeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void DeleteAsync(string entityName, System.Guid id) {
            this.DeleteAsync(entityName, id, null);
        }
        
        public void DeleteAsync(string entityName, System.Guid id, object userState) {
            if ((this.onBeginDeleteDelegate == null)) {
                this.onBeginDeleteDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate(this.OnBeginDelete);
            }
            if ((this.onEndDeleteDelegate == null)) {
                this.onEndDeleteDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate(this.OnEndDelete);
            }
            if ((this.onDeleteCompletedDelegate == null)) {
                this.onDeleteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteCompleted);
            }
            base.InvokeAsync(this.onBeginDeleteDelegate, new object[] {
                        entityName,
                        id}, this.onEndDeleteDelegate, this.onDeleteCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginExecute(object[] inValues, System.AsyncCallback callback, object asyncState) {
            OrganizationRequest request = ((OrganizationRequest)(inValues[0]));
            return ((IOrganizationService)(this)).BeginExecute(request, callback, asyncState);
        }

        private object[] OnEndExecute(System.IAsyncResult result) {
            OrganizationResponse retVal = ((IOrganizationService)(this)).EndExecute(result);
            return new object[] {
                    retVal};
        }
        
        private void OnExecuteCompleted(object state) {
            if ((this.ExecuteCompleted != null)) {
                System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs)(state));
                this.ExecuteCompleted(this, new ExecuteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ExecuteAsync(OrganizationRequest request) {
            this.ExecuteAsync(request, null);
        }
        
        public void ExecuteAsync(OrganizationRequest request, object userState) {
            if ((this.onBeginExecuteDelegate == null)) {
                this.onBeginExecuteDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate(this.OnBeginExecute);
            }
            if ((this.onEndExecuteDelegate == null)) {
                this.onEndExecuteDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate(this.OnEndExecute);
            }
            if ((this.onExecuteCompletedDelegate == null)) {
                this.onExecuteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnExecuteCompleted);
            }
            base.InvokeAsync(this.onBeginExecuteDelegate, new object[] {
                        request}, this.onEndExecuteDelegate, this.onExecuteCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginAssociate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string entityName = ((string)(inValues[0]));
            System.Guid entityId = ((System.Guid)(inValues[1]));
            Relationship relationship = ((Relationship)(inValues[2]));
            EntityReferenceCollection relatedEntities = ((EntityReferenceCollection)(inValues[3]));
            return ((IOrganizationService)(this)).BeginAssociate(entityName, entityId, relationship, relatedEntities, callback, asyncState);
        }
        
        private object[] OnEndAssociate(System.IAsyncResult result) {
            ((IOrganizationService)(this)).EndAssociate(result);
            return null;
        }
        
        private void OnAssociateCompleted(object state) {
            if ((this.AssociateCompleted != null)) {
                System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs)(state));
                this.AssociateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AssociateAsync(string entityName, System.Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) {
            this.AssociateAsync(entityName, entityId, relationship, relatedEntities, null);
        }
        
        public void AssociateAsync(string entityName, System.Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities, object userState) {
            if ((this.onBeginAssociateDelegate == null)) {
                this.onBeginAssociateDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate(this.OnBeginAssociate);
            }
            if ((this.onEndAssociateDelegate == null)) {
                this.onEndAssociateDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate(this.OnEndAssociate);
            }
            if ((this.onAssociateCompletedDelegate == null)) {
                this.onAssociateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAssociateCompleted);
            }
            base.InvokeAsync(this.onBeginAssociateDelegate, new object[] {
                        entityName,
                        entityId,
                        relationship,
                        relatedEntities}, this.onEndAssociateDelegate, this.onAssociateCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginDisassociate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string entityName = ((string)(inValues[0]));
            System.Guid entityId = ((System.Guid)(inValues[1]));
            Relationship relationship = ((Relationship)(inValues[2]));
            EntityReferenceCollection relatedEntities = ((EntityReferenceCollection)(inValues[3]));
            return ((IOrganizationService)(this)).BeginDisassociate(entityName, entityId, relationship, relatedEntities, callback, asyncState);
        }
        
        private object[] OnEndDisassociate(System.IAsyncResult result) {
            ((IOrganizationService)(this)).EndDisassociate(result);
            return null;
        }
        
        private void OnDisassociateCompleted(object state) {
            if ((this.DisassociateCompleted != null)) {
                System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs)(state));
                this.DisassociateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void DisassociateAsync(string entityName, System.Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) {
            this.DisassociateAsync(entityName, entityId, relationship, relatedEntities, null);
        }
        
        public void DisassociateAsync(string entityName, System.Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities, object userState) {
            if ((this.onBeginDisassociateDelegate == null)) {
                this.onBeginDisassociateDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate(this.OnBeginDisassociate);
            }
            if ((this.onEndDisassociateDelegate == null)) {
                this.onEndDisassociateDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate(this.OnEndDisassociate);
            }
            if ((this.onDisassociateCompletedDelegate == null)) {
                this.onDisassociateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDisassociateCompleted);
            }
            base.InvokeAsync(this.onBeginDisassociateDelegate, new object[] {
                        entityName,
                        entityId,
                        relationship,
                        relatedEntities}, this.onEndDisassociateDelegate, this.onDisassociateCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginRetrieveMultiple(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Microsoft.Xrm.Sdk.Query.QueryBase query = ((Microsoft.Xrm.Sdk.Query.QueryBase)(inValues[0]));
            return ((IOrganizationService)(this)).BeginRetrieveMultiple(query, callback, asyncState);
        }
        
        private object[] OnEndRetrieveMultiple(System.IAsyncResult result) {
            EntityCollection retVal = ((IOrganizationService)(this)).EndRetrieveMultiple(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRetrieveMultipleCompleted(object state) {
            if ((this.RetrieveMultipleCompleted != null)) {
                System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs)(state));
                this.RetrieveMultipleCompleted(this, new RetrieveMultipleCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RetrieveMultipleAsync(Microsoft.Xrm.Sdk.Query.QueryBase query) {
            this.RetrieveMultipleAsync(query, null);
        }
        
        public void RetrieveMultipleAsync(Microsoft.Xrm.Sdk.Query.QueryBase query, object userState) {
            if ((this.onBeginRetrieveMultipleDelegate == null)) {
                this.onBeginRetrieveMultipleDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate(this.OnBeginRetrieveMultiple);
            }
            if ((this.onEndRetrieveMultipleDelegate == null)) {
                this.onEndRetrieveMultipleDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate(this.OnEndRetrieveMultiple);
            }
            if ((this.onRetrieveMultipleCompletedDelegate == null)) {
                this.onRetrieveMultipleCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRetrieveMultipleCompleted);
            }
            base.InvokeAsync(this.onBeginRetrieveMultipleDelegate, new object[] {
                        query}, this.onEndRetrieveMultipleDelegate, this.onRetrieveMultipleCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IOrganizationService>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<IOrganizationService>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override IOrganizationService CreateChannel() {
            return new OrganizationServiceClientChannel(this);
        }
        
        private class OrganizationServiceClientChannel : System.ServiceModel.ClientBase<IOrganizationService>.ChannelBase<IOrganizationService>, IOrganizationService {
            public OrganizationServiceClientChannel(System.ServiceModel.ClientBase<IOrganizationService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginCreate(Entity entity, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = entity;
                System.IAsyncResult _result = base.BeginInvoke("Create", _args, callback, asyncState);
                return _result;
            }
            
            public System.Guid EndCreate(System.IAsyncResult result) {
                object[] _args = new object[0];
                System.Guid _result = ((System.Guid)(base.EndInvoke("Create", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginRetrieve(string entityName, System.Guid id, Microsoft.Xrm.Sdk.Query.ColumnSet columnSet, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[3];
                _args[0] = entityName;
                _args[1] = id;
                _args[2] = columnSet;
                System.IAsyncResult _result = base.BeginInvoke("Retrieve", _args, callback, asyncState);
                return _result;
            }
            
            public Entity EndRetrieve(System.IAsyncResult result) {
                object[] _args = new object[0];
                Entity _result = ((Entity)(base.EndInvoke("Retrieve", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginUpdate(Entity entity, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = entity;
                System.IAsyncResult _result = base.BeginInvoke("Update", _args, callback, asyncState);
                return _result;
            }
            
            public void EndUpdate(System.IAsyncResult result) {
                object[] _args = new object[0];
                base.EndInvoke("Update", _args, result);
            }
            
            public System.IAsyncResult BeginDelete(string entityName, System.Guid id, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = entityName;
                _args[1] = id;
                System.IAsyncResult _result = base.BeginInvoke("Delete", _args, callback, asyncState);
                return _result;
            }
            
            public void EndDelete(System.IAsyncResult result) {
                object[] _args = new object[0];
                base.EndInvoke("Delete", _args, result);
            }
            
            public System.IAsyncResult BeginExecute(OrganizationRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Execute", _args, callback, asyncState);
                return _result;
            }
            
            public OrganizationResponse EndExecute(System.IAsyncResult result) {
                object[] _args = new object[0];
                OrganizationResponse _result = ((OrganizationResponse)(base.EndInvoke("Execute", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginAssociate(string entityName, System.Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[4];
                _args[0] = entityName;
                _args[1] = entityId;
                _args[2] = relationship;
                _args[3] = relatedEntities;
                System.IAsyncResult _result = base.BeginInvoke("Associate", _args, callback, asyncState);
                return _result;
            }
            
            public void EndAssociate(System.IAsyncResult result) {
                object[] _args = new object[0];
                base.EndInvoke("Associate", _args, result);
            }
            
            public System.IAsyncResult BeginDisassociate(string entityName, System.Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[4];
                _args[0] = entityName;
                _args[1] = entityId;
                _args[2] = relationship;
                _args[3] = relatedEntities;
                System.IAsyncResult _result = base.BeginInvoke("Disassociate", _args, callback, asyncState);
                return _result;
            }
            
            public void EndDisassociate(System.IAsyncResult result) {
                object[] _args = new object[0];
                base.EndInvoke("Disassociate", _args, result);
            }
            
            public System.IAsyncResult BeginRetrieveMultiple(Microsoft.Xrm.Sdk.Query.QueryBase query, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = query;
                System.IAsyncResult _result = base.BeginInvoke("RetrieveMultiple", _args, callback, asyncState);
                return _result;
            }
            
            public EntityCollection EndRetrieveMultiple(System.IAsyncResult result) {
                object[] _args = new object[0];
                EntityCollection _result = ((EntityCollection)(base.EndInvoke("RetrieveMultiple", _args, result)));
                return _result;
            }
        }

    }
}
