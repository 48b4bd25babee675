using System;

namespace Tobii.Cx.Popup.Server.Data
{
    #region Entities
    #region software_before_install_command
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="software_before_install_command")]
    public partial class software_before_install_command : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new software_before_install_command object.
        /// </summary>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="command">Initial value of the command property.</param>
        /// <param name="wait_for_exit">Initial value of the wait_for_exit property.</param>
        public static software_before_install_command Createsoftware_before_install_command(global::System.Int64 id, global::System.String command, global::System.Boolean wait_for_exit)
        {
            software_before_install_command software_before_install_command = new software_before_install_command();
            software_before_install_command.id = id;
            software_before_install_command.command = command;
            software_before_install_command.wait_for_exit = wait_for_exit;
            return software_before_install_command;
        }

        #endregion

        #region Primitive Properties
    
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int64 id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    Onidchanging(value);
                    ReportPropertyChanging("id");
                    _id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "id");
                    ReportPropertyChanged("id");
                    Onidchanged();
                }
            }
        }
        private global::System.Int64 _id;
        partial void Onidchanging(global::System.Int64 value);
        partial void Onidchanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String command
        {
            get
            {
                return _command;
            }
            set
            {
                Oncommandchanging(value);
                ReportPropertyChanging("command");
                _command = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "command");
                ReportPropertyChanged("command");
                Oncommandchanged();
            }
        }
        private global::System.String _command;
        partial void Oncommandchanging(global::System.String value);
        partial void Oncommandchanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String arguments
        {
            get
            {
                return _arguments;
            }
            set
            {
                Onargumentschanging(value);
                ReportPropertyChanging("arguments");
                _arguments = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "arguments");
                ReportPropertyChanged("arguments");
                Onargumentschanged();
            }
        }
        private global::System.String _arguments;
        partial void Onargumentschanging(global::System.String value);
        partial void Onargumentschanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Int32> order
        {
            get
            {
                return _order;
            }
            set
            {
                Onorderchanging(value);
                ReportPropertyChanging("order");
                _order = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "order");
                ReportPropertyChanged("order");
                Onorderchanged();
            }
        }
        private Nullable<global::System.Int32> _order;
        partial void Onorderchanging(Nullable<global::System.Int32> value);
        partial void Onorderchanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean wait_for_exit
        {
            get
            {
                return _wait_for_exit;
            }
            set
            {
                Onwait_for_exitchanging(value);
                ReportPropertyChanging("wait_for_exit");
                _wait_for_exit = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "wait_for_exit");
                ReportPropertyChanged("wait_for_exit");
                Onwait_for_exitchanged();
            }
        }
        private global::System.Boolean _wait_for_exit;
        partial void Onwait_for_exitchanging(global::System.Boolean value);
        partial void Onwait_for_exitchanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_software_before_install_command_software_id", "software")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public software software
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_before_install_command_software_id", "software").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_before_install_command_software_id", "software").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<software> softwareReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_before_install_command_software_id", "software");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<software>("tobiisoftwareupdateModel.fk_software_before_install_command_software_id", "software", value);
                }
            }
        }

        #endregion

    }
    #endregion
    #region software_before_uninstall_command
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="software_before_uninstall_command")]
    public partial class software_before_uninstall_command : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new software_before_uninstall_command object.
        /// </summary>
        /// <param name="command">Initial value of the command property.</param>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="wait_for_exit">Initial value of the wait_for_exit property.</param>
        public static software_before_uninstall_command Createsoftware_before_uninstall_command(global::System.String command, global::System.Int64 id, global::System.Boolean wait_for_exit)
        {
            software_before_uninstall_command software_before_uninstall_command = new software_before_uninstall_command();
            software_before_uninstall_command.command = command;
            software_before_uninstall_command.id = id;
            software_before_uninstall_command.wait_for_exit = wait_for_exit;
            return software_before_uninstall_command;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String command
        {
            get
            {
                return _command;
            }
            set
            {
                Oncommandchanging(value);
                ReportPropertyChanging("command");
                _command = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "command");
                ReportPropertyChanged("command");
                Oncommandchanged();
            }
        }
        private global::System.String _command;
        partial void Oncommandchanging(global::System.String value);
        partial void Oncommandchanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int64 id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    IdChanging(value);
                    ReportPropertyChanging("id");
                    _id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "id");
                    ReportPropertyChanged("id");
                    IdChanged();
                }
            }
        }
        private global::System.Int64 _id;
        partial void IdChanging(global::System.Int64 value);
        partial void IdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Int32> order
        {
            get
            {
                return _order;
            }
            set
            {
                OrderChanging(value);
                ReportPropertyChanging("order");
                _order = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "order");
                ReportPropertyChanged("order");
                OrderChanged();
            }
        }
        private Nullable<global::System.Int32> _order;
        partial void OrderChanging(Nullable<global::System.Int32> value);
        partial void OrderChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String arguments
        {
            get
            {
                return _arguments;
            }
            set
            {
                Onargumentschanging(value);
                ReportPropertyChanging("arguments");
                _arguments = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "arguments");
                ReportPropertyChanged("arguments");
                Onargumentschanged();
            }
        }
        private global::System.String _arguments;
        partial void Onargumentschanging(global::System.String value);
        partial void Onargumentschanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean wait_for_exit
        {
            get
            {
                return _wait_for_exit;
            }
            set
            {
                Onwait_for_exitchanging(value);
                ReportPropertyChanging("wait_for_exit");
                _wait_for_exit = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "wait_for_exit");
                ReportPropertyChanged("wait_for_exit");
                Onwait_for_exitchanged();
            }
        }
        private global::System.Boolean _wait_for_exit;
        partial void Onwait_for_exitchanging(global::System.Boolean value);
        partial void Onwait_for_exitchanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_software_before_uninstall_command_software_id", "software")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public software software
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_before_uninstall_command_software_id", "software").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_before_uninstall_command_software_id", "software").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<software> softwareReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_before_uninstall_command_software_id", "software");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<software>("tobiisoftwareupdateModel.fk_software_before_uninstall_command_software_id", "software", value);
                }
            }
        }

        #endregion

    }
    #endregion
    #region software_display_name
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="software_display_name")]
    public partial class software_display_name : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new software_display_name object.
        /// </summary>
        /// <param name="display_name">Initial value of the display_name property.</param>
        /// <param name="id">Initial value of the id property.</param>
        public static software_display_name Createsoftware_display_name(global::System.String display_name, global::System.Int64 id)
        {
            software_display_name software_display_name = new software_display_name();
            software_display_name.display_name = display_name;
            software_display_name.id = id;
            return software_display_name;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String display_name
        {
            get
            {
                return _display_name;
            }
            set
            {
                Ondisplay_nameChanging(value);
                ReportPropertyChanging("display_name");
                _display_name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "display_name");
                ReportPropertyChanged("display_name");
                Ondisplay_nameChanged();
            }
        }
        private global::System.String _display_name;
        partial void Ondisplay_nameChanging(global::System.String value);
        partial void Ondisplay_nameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int64 id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    IdChanging(value);
                    ReportPropertyChanging("id");
                    _id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "id");
                    ReportPropertyChanged("id");
                    IdChanged();
                }
            }
        }
        private global::System.Int64 _id;
        partial void IdChanging(global::System.Int64 value);
        partial void IdChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_Software_Display_Name_software_id", "software")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public software software
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_Software_Display_Name_software_id", "software").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_Software_Display_Name_software_id", "software").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<software> softwareReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_Software_Display_Name_software_id", "software");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<software>("tobiisoftwareupdateModel.fk_Software_Display_Name_software_id", "software", value);
                }
            }
        }

        #endregion

    }
    #endregion
    #region software_install_close_application
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="software_install_close_application")]
    public partial class software_install_close_application : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new software_install_close_application object.
        /// </summary>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="process_name">Initial value of the process_name property.</param>
        /// <param name="application_name">Initial value of the application_name property.</param>
        public static software_install_close_application Createsoftware_install_close_application(global::System.Int64 id, global::System.String process_name, global::System.String application_name)
        {
            software_install_close_application software_install_close_application = new software_install_close_application();
            software_install_close_application.id = id;
            software_install_close_application.process_name = process_name;
            software_install_close_application.application_name = application_name;
            return software_install_close_application;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int64 id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    OnidChanging(value);
                    ReportPropertyChanging("id");
                    _id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "id");
                    ReportPropertyChanged("id");
                    OnidChanged();
                }
            }
        }
        private global::System.Int64 _id;
        partial void OnidChanging(global::System.Int64 value);
        partial void OnidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String process_name
        {
            get
            {
                return _process_name;
            }
            set
            {
                Onprocess_nameChanging(value);
                ReportPropertyChanging("process_name");
                _process_name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "process_name");
                ReportPropertyChanged("process_name");
                Onprocess_nameChanged();
            }
        }
        private global::System.String _process_name;
        partial void Onprocess_nameChanging(global::System.String value);
        partial void Onprocess_nameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String application_name
        {
            get
            {
                return _application_name;
            }
            set
            {
                Onapplication_nameChanging(value);
                ReportPropertyChanging("application_name");
                _application_name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "application_name");
                ReportPropertyChanged("application_name");
                Onapplication_nameChanged();
            }
        }
        private global::System.String _application_name;
        partial void Onapplication_nameChanging(global::System.String value);
        partial void Onapplication_nameChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_software_install_close_application_software_id", "software")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public software software
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_install_close_application_software_id", "software").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_install_close_application_software_id", "software").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<software> softwareReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_install_close_application_software_id", "software");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<software>("tobiisoftwareupdateModel.fk_software_install_close_application_software_id", "software", value);
                }
            }
        }

        #endregion

    }
    #endregion
    #region software_update_log
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="software_update_log")]
    public partial class software_update_log : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new software_update_log object.
        /// </summary>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="timestamp">Initial value of the timestamp property.</param>
        public static software_update_log Createsoftware_update_log(global::System.Int64 id, global::System.DateTime timestamp)
        {
            software_update_log software_update_log = new software_update_log();
            software_update_log.id = id;
            software_update_log.timestamp = timestamp;
            return software_update_log;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int64 id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    OnidChanging(value);
                    ReportPropertyChanging("id");
                    _id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "id");
                    ReportPropertyChanged("id");
                    OnidChanged();
                }
            }
        }
        private global::System.Int64 _id;
        partial void OnidChanging(global::System.Int64 value);
        partial void OnidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime timestamp
        {
            get
            {
                return _timestamp;
            }
            set
            {
                OntimestampChanging(value);
                ReportPropertyChanging("timestamp");
                _timestamp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "timestamp");
                ReportPropertyChanged("timestamp");
                OntimestampChanged();
            }
        }
        private global::System.DateTime _timestamp;
        partial void OntimestampChanging(global::System.DateTime value);
        partial void OntimestampChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String unit_serial_number
        {
            get
            {
                return _unit_serial_number;
            }
            set
            {
                Onunit_serial_numberChanging(value);
                ReportPropertyChanging("unit_serial_number");
                _unit_serial_number = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "unit_serial_number");
                ReportPropertyChanged("unit_serial_number");
                Onunit_serial_numberChanged();
            }
        }
        private global::System.String _unit_serial_number;
        partial void Onunit_serial_numberChanging(global::System.String value);
        partial void Onunit_serial_numberChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String client_version
        {
            get
            {
                return _client_version;
            }
            set
            {
                Onclient_versionChanging(value);
                ReportPropertyChanging("client_version");
                _client_version = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "client_version");
                ReportPropertyChanged("client_version");
                Onclient_versionChanged();
            }
        }
        private global::System.String _client_version;
        partial void Onclient_versionChanging(global::System.String value);
        partial void Onclient_versionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String address
        {
            get
            {
                return _address;
            }
            set
            {
                OnaddressChanging(value);
                ReportPropertyChanging("address");
                _address = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "address");
                ReportPropertyChanged("address");
                OnaddressChanged();
            }
        }
        private global::System.String _address;
        partial void OnaddressChanging(global::System.String value);
        partial void OnaddressChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String text
        {
            get
            {
                return _text;
            }
            set
            {
                OntextChanging(value);
                ReportPropertyChanging("text");
                _text = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "text");
                ReportPropertyChanged("text");
                OntextChanged();
            }
        }
        private global::System.String _text;
        partial void OntextChanging(global::System.String value);
        partial void OntextChanged();

        #endregion

    }
    #endregion
    #region tobii_product_code
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="tobii_product_code")]
    public partial class tobii_product_code : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new tobii_product_code object.
        /// </summary>
        /// <param name="code">Initial value of the code property.</param>
        /// <param name="id">Initial value of the id property.</param>
        public static tobii_product_code Createtobii_product_code(global::System.String code, global::System.Int64 id)
        {
            tobii_product_code tobii_product_code = new tobii_product_code();
            tobii_product_code.code = code;
            tobii_product_code.id = id;
            return tobii_product_code;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String code
        {
            get
            {
                return _code;
            }
            set
            {
                OncodeChanging(value);
                ReportPropertyChanging("code");
                _code = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "code");
                ReportPropertyChanged("code");
                OncodeChanged();
            }
        }
        private global::System.String _code;
        partial void OncodeChanging(global::System.String value);
        partial void OncodeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Int64 id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    IdChanging(value);
                    ReportPropertyChanging("id");
                    _id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "id");
                    ReportPropertyChanged("id");
                    IdChanged();
                }
            }
        }
        private global::System.Int64 _id;
        partial void IdChanging(global::System.Int64 value);
        partial void IdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String description
        {
            get
            {
                return _description;
            }
            set
            {
                OndescriptionChanging(value);
                ReportPropertyChanging("description");
                _description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "description");
                ReportPropertyChanged("description");
                OndescriptionChanged();
            }
        }
        private global::System.String _description;
        partial void OndescriptionChanging(global::System.String value);
        partial void OndescriptionChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "software_availability", "software")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<software> software
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<software>("tobiisoftwareupdateModel.software_availability", "software");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<software>("tobiisoftwareupdateModel.software_availability", "software", value);
                }
            }
        }

        #endregion

    }
    #endregion

    #endregion

}
