#pragma warning disable 1591

namespace CrmField.Win8App
{
    public partial class App : global::Windows.UI.Xaml.Markup.IXamlMetadataProvider
    {
        private global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlTypeInfoProvider _provider;

        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlType(global::System.Type type)
        {
            if(_provider == null)
            {
                _provider = new global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlTypeInfoProvider();
            }
            return _provider.GetXamlTypeByType(type);
        }

        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        {
            if(_provider == null)
            {
                _provider = new global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlTypeInfoProvider();
            }
            return _provider.GetXamlTypeByName(fullName);
        }
    }
}

namespace CrmField.Win8App.CrmField_Win8App_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class XamlTypeInfoProvider
    {
        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)
        {
            global::Windows.UI.Xaml.Markup.IXamlType xamlType;
            if (_xamlTypeCacheByType.TryGetValue(type, out xamlType))
            {
                return xamlType;
            }
            int typeIndex = LookupTypeIndexByType(type);
            if(typeIndex != -1)
            {
                xamlType = CreateXamlType(typeIndex);
            }
            if (xamlType != null)
            {
                _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
            }
            return xamlType;
        }

        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            global::Windows.UI.Xaml.Markup.IXamlType xamlType;
            if (_xamlTypeCacheByName.TryGetValue(typeName, out xamlType))
            {
                return xamlType;
            }
            int typeIndex = LookupTypeIndexByName(typeName);
            if(typeIndex != -1)
            {
                xamlType = CreateXamlType(typeIndex);
            }
            if (xamlType != null)
            {
                _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
            }
            return xamlType;
        }

        public global::Windows.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }
            global::Windows.UI.Xaml.Markup.IXamlMember xamlMember;
            if (_xamlMembers.TryGetValue(longMemberName, out xamlMember))
            {
                return xamlMember;
            }
            xamlMember = CreateXamlMember(longMemberName);
            if (xamlMember != null)
            {
                _xamlMembers.Add(longMemberName, xamlMember);
            }
            return xamlMember;
        }

        global::System.Collections.Generic.Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlType>
                _xamlTypeCacheByName = new global::System.Collections.Generic.Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlType>();

        global::System.Collections.Generic.Dictionary<global::System.Type, global::Windows.UI.Xaml.Markup.IXamlType>
                _xamlTypeCacheByType = new global::System.Collections.Generic.Dictionary<global::System.Type, global::Windows.UI.Xaml.Markup.IXamlType>();

        global::System.Collections.Generic.Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlMember>
                _xamlMembers = new global::System.Collections.Generic.Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlMember>();

        string[] _typeNameTable = null;
        global::System.Type[] _typeTable = null;

        private void InitTypeTables()
        {
            _typeNameTable = new string[5];
            _typeNameTable[0] = "CrmField.Win8App.UserControls.MapsViewer";
            _typeNameTable[1] = "Windows.UI.Xaml.Controls.UserControl";
            _typeNameTable[2] = "String";
            _typeNameTable[3] = "Bing.Maps.Map";
            _typeNameTable[4] = "Windows.UI.Xaml.DependencyObject";

            _typeTable = new global::System.Type[5];
            _typeTable[0] = typeof(global::CrmField.Win8App.UserControls.MapsViewer);
            _typeTable[1] = typeof(global::Windows.UI.Xaml.Controls.UserControl);
            _typeTable[2] = typeof(global::System.String);
            _typeTable[3] = typeof(global::Bing.Maps.Map);
            _typeTable[4] = typeof(global::Windows.UI.Xaml.DependencyObject);
        }

        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if(0 == string.CompareOrdinal(_typeNameTable[i], typeName))
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for(int i=0; i<_typeTable.Length; i++)
            {
                if(type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private object Activate_0_MapsViewer() { return new global::CrmField.Win8App.UserControls.MapsViewer(); }

        private object Activate_3_Map() { return new global::Bing.Maps.Map(); }

        private global::Windows.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlSystemBaseType xamlType = null;
            global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlUserType userType;
            string typeName = _typeNameTable[typeIndex];
            global::System.Type type = _typeTable[typeIndex];

            switch (typeIndex)
            {

            case 0:   //  CrmField.Win8App.UserControls.MapsViewer
                userType = new global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                userType.Activator = Activate_0_MapsViewer;
                userType.AddMemberName("Address");
                xamlType = userType;
                break;

            case 1:   //  Windows.UI.Xaml.Controls.UserControl
                xamlType = new global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlSystemBaseType(typeName, type);
                break;

            case 2:   //  String
                xamlType = new global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlSystemBaseType(typeName, type);
                break;

            case 3:   //  Bing.Maps.Map
                userType = new global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                userType.Activator = Activate_3_Map;
                xamlType = userType;
                break;

            case 4:   //  Windows.UI.Xaml.DependencyObject
                xamlType = new global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlSystemBaseType(typeName, type);
                break;
            }
            return xamlType;
        }

        private object get_0_MapsViewer_Address(object instance)
        {
            var that = (global::CrmField.Win8App.UserControls.MapsViewer)instance;
            return that.Address;
        }
        private void set_0_MapsViewer_Address(object instance, object Value)
        {
            var that = (global::CrmField.Win8App.UserControls.MapsViewer)instance;
            that.Address = (global::System.String)Value;
        }

        private global::Windows.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlMember xamlMember = null;
            global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlUserType userType;

            switch (longMemberName)
            {
            case "CrmField.Win8App.UserControls.MapsViewer.Address":
                userType = (global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("CrmField.Win8App.UserControls.MapsViewer");
                xamlMember = new global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlMember(this, "Address", "String");
                xamlMember.SetTargetTypeName("CrmField.Win8App.UserControls.MapsViewer");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_0_MapsViewer_Address;
                xamlMember.Setter = set_0_MapsViewer_Address;
                break;
            }
            return xamlMember;
        }
    }
}

namespace CrmField.Win8App.CrmField_Win8App_XamlTypeInfo
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    internal class XamlSystemBaseType : global::Windows.UI.Xaml.Markup.IXamlType
    {
        string _fullName;
        global::System.Type _underlyingType;

        public XamlSystemBaseType(string fullName, global::System.Type underlyingType)
        {
            _fullName = fullName;
            _underlyingType = underlyingType;
        }

        public string FullName { get { return _fullName; } }

        public global::System.Type UnderlyingType
        {
            get
            {
                return _underlyingType;
            }
        }

        public virtual global::Windows.UI.Xaml.Markup.IXamlType BaseType
        {
            get
            {
                throw new global::System    .NotImplementedException();
            }
        }

        public virtual global::Windows.UI.Xaml.Markup.IXamlMember ContentProperty
        {
            get
            {
                throw new global::System.NotImplementedException();
            }
        }

        public virtual global::Windows.UI.Xaml.Markup.IXamlMember GetMember(string name)
        {
            throw new global::System.NotImplementedException();
        }

        public virtual bool IsArray
        {
            get
            {
                throw new global::System.NotImplementedException();
            }
        }

        public virtual bool IsCollection
        {
            get
            {
                throw new global::System.NotImplementedException();
            }
        }

        public virtual bool IsConstructible
        {
            get
            {
                throw new global::System.NotImplementedException();
            }
        }

        public virtual bool IsDictionary
        {
            get
            {
                throw new global::System.NotImplementedException();
            }
        }

        public virtual bool IsMarkupExtension
        {
            get
            {
                throw new global::System.NotImplementedException();
            }
        }

        public virtual bool IsBindable
        {
            get
            {
                throw new global::System.NotImplementedException();
            }
        }

        public virtual global::Windows.UI.Xaml.Markup.IXamlType ItemType
        {
            get
            {
                throw new global::System.NotImplementedException();
            }
        }

        public virtual global::Windows.UI.Xaml.Markup.IXamlType KeyType
        {
            get
            {
                throw new global::System.NotImplementedException();
            }
        }

        public virtual object ActivateInstance()
        {
            throw new global::System.NotImplementedException();
        }

        public virtual void AddToMap(object instance, object key, object item)
        {
            throw new global::System.NotImplementedException();
        }

        public virtual void AddToVector(object instance, object item)
        {
            throw new global::System.NotImplementedException();
        }

        public virtual void RunInitializer()
        {
            throw new global::System.NotImplementedException();
        }

        public virtual object CreateFromString(string input)
        {
            throw new global::System.NotImplementedException();
        }

    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    internal class XamlUserType : XamlSystemBaseType
    {
        XamlTypeInfoProvider _provider;
        global::Windows.UI.Xaml.Markup.IXamlType _baseType;

        bool _isArray;
        bool _isMarkupExtension;
        bool _isBindable;

        string _contentPropertyName;
        string _itemTypeName;
        string _keyTypeName;

        global::System.Collections.Generic.Dictionary<string,string> _memberNames;
        global::System.Collections.Generic.Dictionary<string,object> _enumValues;

        public XamlUserType(XamlTypeInfoProvider provider, string fullName, global::System.Type fullType, global::Windows.UI.Xaml.Markup.IXamlType baseType) : 
                base(fullName, fullType)
        {
            _provider = provider;
            _baseType = baseType;
        }

        public override global::Windows.UI.Xaml.Markup.IXamlType BaseType
        {
            get
            {
                return _baseType;
            }
        }

        public override bool IsArray
        {
            get
            {
                return _isArray;
            }
        }

        public override bool IsCollection
        {
            get
            {
                return CollectionAdd != null;
            }
        }

        public override bool IsConstructible
        {
            get
            {
                return Activator != null;
            }
        }

        public override bool IsDictionary
        {
            get
            {
                return DictionaryAdd != null;
            }
        }

        public override bool IsMarkupExtension
        {
            get
            {
                return _isMarkupExtension;
            }
        }

        public override bool IsBindable
        {
            get
            {
                return _isBindable;
            }
        }

        public override global::Windows.UI.Xaml.Markup.IXamlMember ContentProperty
        {
            get
            {
                return _provider.GetMemberByLongName(_contentPropertyName);
            }
        }

        public override global::Windows.UI.Xaml.Markup.IXamlType ItemType
        {
            get
            {
                return _provider.GetXamlTypeByName(_itemTypeName);
            }
        }

        public override global::Windows.UI.Xaml.Markup.IXamlType KeyType
        {
            get
            {
                return _provider.GetXamlTypeByName(_keyTypeName);
            }
        }

        public override global::Windows.UI.Xaml.Markup.IXamlMember GetMember(string name)
        {
            if(_memberNames == null)
            {
                return null;
            }

            string longName;
            if(_memberNames.TryGetValue(name, out longName))
            {
                return _provider.GetMemberByLongName(longName);
            }

            return null;
        }

        public override object ActivateInstance()
        {
            return Activator();
        }

        public override void AddToMap(object instance, object key, object item)
        {
            DictionaryAdd(instance, key, item);
        }

        public override void AddToVector(object instance, object item)
        {
            CollectionAdd(instance, item);
        }

        public override void RunInitializer()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(UnderlyingType.TypeHandle);
        }

        public override object CreateFromString(string input)
        {
            if(_enumValues != null)
            {
                int combinedValue = 0;

                string[] valueParts = input.Split(',');
                foreach(string valuePart in valueParts)
                {
                    try
                    {
                        int partValue = 0;
                        object enumMemberValue;
                        if (_enumValues.TryGetValue(valuePart.Trim(), out enumMemberValue))
                        {
                            // case 1: this is a member name
                            partValue = global::System.Convert.ToInt32(enumMemberValue);
                        }
                        else
                        {
                            try
                            {
                                // case 2: this is an integer value
                                partValue = global::System.Convert.ToInt32(valuePart.Trim());
                            }
                            catch (global::System.FormatException)
                            {
                                // case 3: this is a case-insensitive member name (incorrect case)
                                foreach (string memberName in _enumValues.Keys)
                                {
                                    if (string.Compare(valuePart.Trim(), memberName, global::System.StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        if (_enumValues.TryGetValue(memberName.Trim(), out enumMemberValue))
                                        {
                                            partValue = global::System.Convert.ToInt32(enumMemberValue);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        combinedValue |= partValue;
                    }
                    catch(global::System.FormatException)
                    {
                        throw new global::System.ArgumentException(input, FullName);
                    }
                }
                return combinedValue;
            }
            else
            {
                throw new global::System.ArgumentException(input, FullName);
            }
        }

        public Activator Activator { get; set; }
        public AddToCollection CollectionAdd { get; set; }
        public AddToDictionary DictionaryAdd { get; set; }

        public void SetContentPropertyName(string contentPropertyName)
        {
            _contentPropertyName = contentPropertyName;
        }

        public void SetIsArray()
        {
            _isArray = true;
        }

        public void SetIsMarkupExtension()
        {
            _isMarkupExtension = true;
        }

        public void SetIsBindable()
        {
            _isBindable = true;
        }

        public void SetItemTypeName(string itemTypeName)
        {
            _itemTypeName = itemTypeName;
        }

        public void SetKeyTypeName(string keyTypeName)
        {
            _keyTypeName = keyTypeName;
        }

        public void AddMemberName(string shortName)
        {
            if(_memberNames == null)
            {
                _memberNames = new global::System.Collections.Generic.Dictionary<string,string>();
            }

            _memberNames.Add(shortName, FullName + "." + shortName);
        }

        public void AddEnumValue(string name, object value)
        {
            if(_enumValues == null)
            {
                _enumValues = new global::System.Collections.Generic.Dictionary<string,object>();
            }
            
            _enumValues.Add(name, value);
        }

    }

    internal delegate object Activator();
    internal delegate void AddToCollection(object instance, object item);
    internal delegate void AddToDictionary(object instance, object key, object item);
    internal delegate object Getter(object instance);
    internal delegate void Setter(object instance, object value);

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class XamlMember : global::Windows.UI.Xaml.Markup.IXamlMember
    {
        global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlTypeInfoProvider _provider;
        string _name;
        bool _isAttachable;
        bool _isDependencyProperty;
        bool _isReadOnly;

        string _typeName;
        string _targetTypeName;

        public XamlMember(global::CrmField.Win8App.CrmField_Win8App_XamlTypeInfo.XamlTypeInfoProvider provider, string name, string typeName)
        {
            _name = name;
            _typeName = typeName;
            _provider = provider;
        }

        public string Name { get { return _name; } }

        public global::Windows.UI.Xaml.Markup.IXamlType Type
        {
            get { return _provider.GetXamlTypeByName(_typeName); }
        }

        public void SetTargetTypeName(string targetTypeName)
        {
            _targetTypeName = targetTypeName;
        }
        public global::Windows.UI.Xaml.Markup.IXamlType TargetType
        {
            get { return _provider.GetXamlTypeByName(_targetTypeName); }
        }

        public void SetIsAttachable() { _isAttachable = true; }
        public bool IsAttachable { get { return _isAttachable; } }

        public void SetIsDependencyProperty() { _isDependencyProperty = true; }
        public bool IsDependencyProperty { get { return _isDependencyProperty; } }

        public void SetIsReadOnly() { _isReadOnly = true; }
        public bool IsReadOnly { get { return _isReadOnly; } }

        public Getter Getter { get; set; }
        public object GetValue(object instance)
        {
            if (Getter != null)
                return Getter(instance);
            else
                throw new global::System.InvalidOperationException("GetValue");
        }

        public Setter Setter { get; set; }
        public void SetValue(object instance, object value)
        {
            if (Setter != null)
                Setter(instance, value);
            else
                throw new global::System.InvalidOperationException("SetValue");
        }
    }
}

#pragma warning restore 1591
