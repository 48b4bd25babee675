using System;
using System.ComponentModel;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Tobii.Cx.Popup.Server.Data
{
    #region Entities
    
    /// <summary>
    /// No D-Doc is available for this Entity
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="software")]
    public partial class software : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new software object.
        /// </summary>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="name">Initial value of the name property.</param>
        /// <param name="is_auto_update_client">Initial value of the is_auto_update_client property.</param>
        /// <param name="is_eye_control_suite">Initial value of the is_eye_control_suite property.</param>
        public static software Createsoftware(global::System.Int32 id, global::System.String name, global::System.Boolean is_auto_update_client, global::System.Boolean is_eye_control_suite)
        {
            software software = new software();
            software.id = id;
            software.name = name;
            software.is_auto_update_client = is_auto_update_client;
            software.is_eye_control_suite = is_eye_control_suite;
            return software;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 id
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
                    _id = StructuralObject.SetValidValue(value, "id");
                    ReportPropertyChanged("id");
                    OnidChanged();
                }
            }
        }
        private global::System.Int32 _id;
        partial void OnidChanging(global::System.Int32 value);
        partial void OnidChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String name
        {
            get
            {
                return _name;
            }
            set
            {
                OnnameChanging(value);
                ReportPropertyChanging("name");
                _name = StructuralObject.SetValidValue(value, false, "name");
                ReportPropertyChanged("name");
                OnnameChanged();
            }
        }
        private global::System.String _name;
        partial void OnnameChanging(global::System.String value);
        partial void OnnameChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean is_auto_update_client
        {
            get
            {
                return _is_auto_update_client;
            }
            set
            {
                Onis_auto_update_clientChanging(value);
                ReportPropertyChanging("is_auto_update_client");
                _is_auto_update_client = StructuralObject.SetValidValue(value, "is_auto_update_client");
                ReportPropertyChanged("is_auto_update_client");
                Onis_auto_update_clientChanged();
            }
        }
        private global::System.Boolean _is_auto_update_client;
        partial void Onis_auto_update_clientChanging(global::System.Boolean value);
        partial void Onis_auto_update_clientChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> language
        {
            get
            {
                return _language;
            }
            set
            {
                OnlanguageChanging(value);
                ReportPropertyChanging("language");
                _language = StructuralObject.SetValidValue(value, "language");
                ReportPropertyChanged("language");
                OnlanguageChanged();
            }
        }
        private Nullable<global::System.Int32> _language;
        partial void OnlanguageChanging(Nullable<global::System.Int32> value);
        partial void OnlanguageChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean is_eye_control_suite
        {
            get
            {
                return _is_eye_control_suite;
            }
            set
            {
                Onis_eye_control_suiteChanging(value);
                ReportPropertyChanging("is_eye_control_suite");
                _is_eye_control_suite = StructuralObject.SetValidValue(value, "is_eye_control_suite");
                ReportPropertyChanged("is_eye_control_suite");
                Onis_eye_control_suiteChanged();
            }
        }
        private global::System.Boolean _is_eye_control_suite;
        partial void Onis_eye_control_suiteChanging(global::System.Boolean value);
        partial void Onis_eye_control_suiteChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_software_before_uninstall_command_software_id", "software_before_uninstall_command")]
        public EntityCollection<software_before_uninstall_command> software_before_uninstall_command
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<software_before_uninstall_command>("tobiisoftwareupdateModel.fk_software_before_uninstall_command_software_id", "software_before_uninstall_command");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<software_before_uninstall_command>("tobiisoftwareupdateModel.fk_software_before_uninstall_command_software_id", "software_before_uninstall_command", value);
                }
            }
        }
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_Software_Display_Name_software_id", "software_display_name")]
        public EntityCollection<software_display_name> software_display_name
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<software_display_name>("tobiisoftwareupdateModel.fk_Software_Display_Name_software_id", "software_display_name");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<software_display_name>("tobiisoftwareupdateModel.fk_Software_Display_Name_software_id", "software_display_name", value);
                }
            }
        }
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_Version_software_id", "version")]
        public EntityCollection<version> version
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<version>("tobiisoftwareupdateModel.fk_Version_software_id", "version");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<version>("tobiisoftwareupdateModel.fk_Version_software_id", "version", value);
                }
            }
        }
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "software_availability", "tobii_product_code")]
        public EntityCollection<tobii_product_code> tobii_product_code
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<tobii_product_code>("tobiisoftwareupdateModel.software_availability", "tobii_product_code");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<tobii_product_code>("tobiisoftwareupdateModel.software_availability", "tobii_product_code", value);
                }
            }
        }
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_software_after_install_command_software_id", "software_after_install_command")]
        public EntityCollection<software_after_install_command> software_after_install_command
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<software_after_install_command>("tobiisoftwareupdateModel.fk_software_after_install_command_software_id", "software_after_install_command");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<software_after_install_command>("tobiisoftwareupdateModel.fk_software_after_install_command_software_id", "software_after_install_command", value);
                }
            }
        }
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_software_after_uninstall_command_software_id", "software_after_uninstall_command")]
        public EntityCollection<software_after_uninstall_command> software_after_uninstall_command
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<software_after_uninstall_command>("tobiisoftwareupdateModel.fk_software_after_uninstall_command_software_id", "software_after_uninstall_command");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<software_after_uninstall_command>("tobiisoftwareupdateModel.fk_software_after_uninstall_command_software_id", "software_after_uninstall_command", value);
                }
            }
        }
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_software_before_install_command_software_id", "software_before_install_command")]
        public EntityCollection<software_before_install_command> software_before_install_command
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<software_before_install_command>("tobiisoftwareupdateModel.fk_software_before_install_command_software_id", "software_before_install_command");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<software_before_install_command>("tobiisoftwareupdateModel.fk_software_before_install_command_software_id", "software_before_install_command", value);
                }
            }
        }
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_software_install_close_application_software_id", "software_install_close_application")]
        public EntityCollection<software_install_close_application> software_install_close_application
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<software_install_close_application>("tobiisoftwareupdateModel.fk_software_install_close_application_software_id", "software_install_close_application");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<software_install_close_application>("tobiisoftwareupdateModel.fk_software_install_close_application_software_id", "software_install_close_application", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No D-Doc is available for this Entity
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="software_after_install_command")]
    public partial class software_after_install_command : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new software_after_install_command object.
        /// </summary>
        /// <param name="command">Initial value of the command property.</param>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="wait_for_exit">Initial value of the wait_for_exit property.</param>
        public static software_after_install_command Createsoftware_after_install_command(global::System.String command, global::System.Int64 id, global::System.Boolean wait_for_exit)
        {
            software_after_install_command software_after_install_command = new software_after_install_command();
            software_after_install_command.command = command;
            software_after_install_command.id = id;
            software_after_install_command.wait_for_exit = wait_for_exit;
            return software_after_install_command;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String arguments
        {
            get
            {
                return _arguments;
            }
            set
            {
                OnargumentsChanging(value);
                ReportPropertyChanging("arguments");
                _arguments = StructuralObject.SetValidValue(value, true, "arguments");
                ReportPropertyChanged("arguments");
                OnargumentsChanged();
            }
        }
        private global::System.String _arguments;
        partial void OnargumentsChanging(global::System.String value);
        partial void OnargumentsChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String command
        {
            get
            {
                return _command;
            }
            set
            {
                OncommandChanging(value);
                ReportPropertyChanging("command");
                _command = StructuralObject.SetValidValue(value, false, "command");
                ReportPropertyChanged("command");
                OncommandChanged();
            }
        }
        private global::System.String _command;
        partial void OncommandChanging(global::System.String value);
        partial void OncommandChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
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
                    _id = StructuralObject.SetValidValue(value, "id");
                    ReportPropertyChanged("id");
                    OnidChanged();
                }
            }
        }
        private global::System.Int64 _id;
        partial void OnidChanging(global::System.Int64 value);
        partial void OnidChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> order
        {
            get
            {
                return _order;
            }
            set
            {
                OnorderChanging(value);
                ReportPropertyChanging("order");
                _order = StructuralObject.SetValidValue(value, "order");
                ReportPropertyChanged("order");
                OnorderChanged();
            }
        }
        private Nullable<global::System.Int32> _order;
        partial void OnorderChanging(Nullable<global::System.Int32> value);
        partial void OnorderChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean wait_for_exit
        {
            get
            {
                return _wait_for_exit;
            }
            set
            {
                Onwait_for_exitChanging(value);
                ReportPropertyChanging("wait_for_exit");
                _wait_for_exit = StructuralObject.SetValidValue(value, "wait_for_exit");
                ReportPropertyChanged("wait_for_exit");
                Onwait_for_exitChanged();
            }
        }
        private global::System.Boolean _wait_for_exit;
        partial void Onwait_for_exitChanging(global::System.Boolean value);
        partial void Onwait_for_exitChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_software_after_install_command_software_id", "software")]
        public software software
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_after_install_command_software_id", "software").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_after_install_command_software_id", "software").Value = value;
            }
        }
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<software> softwareReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_after_install_command_software_id", "software");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<software>("tobiisoftwareupdateModel.fk_software_after_install_command_software_id", "software", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// No D-Doc is available for this Entity
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="software_after_uninstall_command")]
    public partial class software_after_uninstall_command : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new software_after_uninstall_command object.
        /// </summary>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="command">Initial value of the command property.</param>
        /// <param name="wait_for_exit">Initial value of the wait_for_exit property.</param>
        public static software_after_uninstall_command Createsoftware_after_uninstall_command(global::System.Int64 id, global::System.String command, global::System.Boolean wait_for_exit)
        {
            software_after_uninstall_command software_after_uninstall_command = new software_after_uninstall_command();
            software_after_uninstall_command.id = id;
            software_after_uninstall_command.command = command;
            software_after_uninstall_command.wait_for_exit = wait_for_exit;
            return software_after_uninstall_command;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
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
                    _id = StructuralObject.SetValidValue(value, "id");
                    ReportPropertyChanged("id");
                    OnidChanged();
                }
            }
        }
        private global::System.Int64 _id;
        partial void OnidChanging(global::System.Int64 value);
        partial void OnidChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String command
        {
            get
            {
                return _command;
            }
            set
            {
                OncommandChanging(value);
                ReportPropertyChanging("command");
                _command = StructuralObject.SetValidValue(value, false, "command");
                ReportPropertyChanged("command");
                OncommandChanged();
            }
        }
        private global::System.String _command;
        partial void OncommandChanging(global::System.String value);
        partial void OncommandChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String arguments
        {
            get
            {
                return _arguments;
            }
            set
            {
                OnargumentsChanging(value);
                ReportPropertyChanging("arguments");
                _arguments = StructuralObject.SetValidValue(value, true, "arguments");
                ReportPropertyChanged("arguments");
                OnargumentsChanged();
            }
        }
        private global::System.String _arguments;
        partial void OnargumentsChanging(global::System.String value);
        partial void OnargumentsChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> order
        {
            get
            {
                return _order;
            }
            set
            {
                OnorderChanging(value);
                ReportPropertyChanging("order");
                _order = StructuralObject.SetValidValue(value, "order");
                ReportPropertyChanged("order");
                OnorderChanged();
            }
        }
        private Nullable<global::System.Int32> _order;
        partial void OnorderChanging(Nullable<global::System.Int32> value);
        partial void OnorderChanged();
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean wait_for_exit
        {
            get
            {
                return _wait_for_exit;
            }
            set
            {
                Onwait_for_exitChanging(value);
                ReportPropertyChanging("wait_for_exit");
                _wait_for_exit = StructuralObject.SetValidValue(value, "wait_for_exit");
                ReportPropertyChanged("wait_for_exit");
                Onwait_for_exitChanged();
            }
        }
        private global::System.Boolean _wait_for_exit;
        partial void Onwait_for_exitChanging(global::System.Boolean value);
        partial void Onwait_for_exitChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_software_after_uninstall_command_software_id", "software")]
        public software software
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_after_uninstall_command_software_id", "software").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_after_uninstall_command_software_id", "software").Value = value;
            }
        }
        /// <summary>
        /// No D-Doc is available for this property
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<software> softwareReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_software_after_uninstall_command_software_id", "software");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<software>("tobiisoftwareupdateModel.fk_software_after_uninstall_command_software_id", "software", value);
                }
            }
        }

        #endregion
    }

    #endregion
    
}
