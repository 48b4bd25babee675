using System;
using System.ComponentModel;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Tobii.Cx.Popup.Server.Data
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="version_before_install_command")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [System.Serializable()]
    public partial class version_before_install_command : EntityObject
    {
        private long _id;
        private string _command;
        private string _arguments;
        private Nullable<Int32> _order;
        private bool _wait_for_exit;

        #region Factory Method
    
        /// <summary>
        /// Create a new version_before_install_command object.
        /// </summary>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="command">Initial value of the command property.</param>
        /// <param name="wait_for_exit">Initial value of the wait_for_exit property.</param>
        public static version_before_install_command Createversion_before_install_command(global::System.Int64 id, global::System.String command, global::System.Boolean wait_for_exit)
        {
            version_before_install_command version_before_install_command = new version_before_install_command();
            version_before_install_command.id = id;
            version_before_install_command.command = command;
            version_before_install_command.wait_for_exit = wait_for_exit;
            return version_before_install_command;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long id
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
        partial void OnidChanging(long value);
        partial void OnidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string command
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
        partial void OncommandChanging(string value);
        partial void OncommandChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string arguments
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
        partial void OnargumentsChanging(string value);
        partial void OnargumentsChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> order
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
        partial void OnorderChanging(Nullable<int> value);
        partial void OnorderChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool wait_for_exit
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
        partial void Onwait_for_exitChanging(bool value);
        partial void Onwait_for_exitChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_version_before_install_command_version_id", "version")]
        public version version
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_before_install_command_version_id", "version").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_before_install_command_version_id", "version").Value = value;
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<version> versionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_before_install_command_version_id", "version");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<version>("tobiisoftwareupdateModel.fk_version_before_install_command_version_id", "version", value);
                }
            }
        }

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="version_before_uninstall_command")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [System.Serializable()]
    public partial class version_before_uninstall_command : EntityObject
    {
        private string _command;
        private long _id;
        private Nullable<Int32> _order;
        private string _arguments;
        private bool _wait_for_exit;

        #region Factory Method
    
        /// <summary>
        /// Create a new version_before_uninstall_command object.
        /// </summary>
        /// <param name="command">Initial value of the command property.</param>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="wait_for_exit">Initial value of the wait_for_exit property.</param>
        public static version_before_uninstall_command Createversion_before_uninstall_command(global::System.String command, global::System.Int64 id, global::System.Boolean wait_for_exit)
        {
            version_before_uninstall_command version_before_uninstall_command = new version_before_uninstall_command();
            version_before_uninstall_command.command = command;
            version_before_uninstall_command.id = id;
            version_before_uninstall_command.wait_for_exit = wait_for_exit;
            return version_before_uninstall_command;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string command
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
        partial void OncommandChanging(string value);
        partial void OncommandChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long id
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
        partial void OnidChanging(long value);
        partial void OnidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> order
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
        partial void OnorderChanging(Nullable<int> value);
        partial void OnorderChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string arguments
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
        partial void OnargumentsChanging(string value);
        partial void OnargumentsChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool wait_for_exit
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
        partial void Onwait_for_exitChanging(bool value);
        partial void Onwait_for_exitChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_Version_Before_Uninstall_Command_version_id", "version")]
        public version version
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_Version_Before_Uninstall_Command_version_id", "version").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_Version_Before_Uninstall_Command_version_id", "version").Value = value;
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<version> versionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_Version_Before_Uninstall_Command_version_id", "version");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<version>("tobiisoftwareupdateModel.fk_Version_Before_Uninstall_Command_version_id", "version", value);
                }
            }
        }

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="version_comment")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [System.Serializable()]
    public partial class version_comment : EntityObject
    {
        private string _body;
        private string _header;
        private long _id;

        #region Factory Method
    
        /// <summary>
        /// Create a new version_comment object.
        /// </summary>
        /// <param name="id">Initial value of the id property.</param>
        public static version_comment Createversion_comment(global::System.Int64 id)
        {
            version_comment version_comment = new version_comment();
            version_comment.id = id;
            return version_comment;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string body
        {
            get
            {
                return _body;
            }
            set
            {
                OnbodyChanging(value);
                ReportPropertyChanging("body");
                _body = StructuralObject.SetValidValue(value, true, "body");
                ReportPropertyChanged("body");
                OnbodyChanged();
            }
        }
        partial void OnbodyChanging(string value);
        partial void OnbodyChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string header
        {
            get
            {
                return _header;
            }
            set
            {
                OnheaderChanging(value);
                ReportPropertyChanging("header");
                _header = StructuralObject.SetValidValue(value, true, "header");
                ReportPropertyChanged("header");
                OnheaderChanged();
            }
        }
        partial void OnheaderChanging(string value);
        partial void OnheaderChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long id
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
        partial void OnidChanging(long value);
        partial void OnidChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_Version_comment_version_id", "version")]
        public version version
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_Version_comment_version_id", "version").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_Version_comment_version_id", "version").Value = value;
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<version> versionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_Version_comment_version_id", "version");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<version>("tobiisoftwareupdateModel.fk_Version_comment_version_id", "version", value);
                }
            }
        }

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="version_depends_on_dotnet")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [System.Serializable()]
    public partial class version_depends_on_dotnet : EntityObject
    {
        private long _version_id;
        private int _net_major;
        private int _net_minor;
        private int _net_build;
        private Nullable<Int32> _net_revision;
        private int _type;

        #region Factory Method
    
        /// <summary>
        /// Create a new version_depends_on_dotnet object.
        /// </summary>
        /// <param name="version_id">Initial value of the version_id property.</param>
        /// <param name="net_major">Initial value of the net_major property.</param>
        /// <param name="net_minor">Initial value of the net_minor property.</param>
        /// <param name="net_build">Initial value of the net_build property.</param>
        /// <param name="type">Initial value of the type property.</param>
        public static version_depends_on_dotnet Createversion_depends_on_dotnet(global::System.Int64 version_id, global::System.Int32 net_major, global::System.Int32 net_minor, global::System.Int32 net_build, global::System.Int32 type)
        {
            version_depends_on_dotnet version_depends_on_dotnet = new version_depends_on_dotnet();
            version_depends_on_dotnet.version_id = version_id;
            version_depends_on_dotnet.net_major = net_major;
            version_depends_on_dotnet.net_minor = net_minor;
            version_depends_on_dotnet.net_build = net_build;
            version_depends_on_dotnet.type = type;
            return version_depends_on_dotnet;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long version_id
        {
            get
            {
                return _version_id;
            }
            set
            {
                if (_version_id != value)
                {
                    Onversion_idChanging(value);
                    ReportPropertyChanging("version_id");
                    _version_id = StructuralObject.SetValidValue(value, "version_id");
                    ReportPropertyChanged("version_id");
                    Onversion_idChanged();
                }
            }
        }
        partial void Onversion_idChanging(long value);
        partial void Onversion_idChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int net_major
        {
            get
            {
                return _net_major;
            }
            set
            {
                Onnet_majorChanging(value);
                ReportPropertyChanging("net_major");
                _net_major = StructuralObject.SetValidValue(value, "net_major");
                ReportPropertyChanged("net_major");
                Onnet_majorChanged();
            }
        }
        partial void Onnet_majorChanging(int value);
        partial void Onnet_majorChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int net_minor
        {
            get
            {
                return _net_minor;
            }
            set
            {
                Onnet_minorChanging(value);
                ReportPropertyChanging("net_minor");
                _net_minor = StructuralObject.SetValidValue(value, "net_minor");
                ReportPropertyChanged("net_minor");
                Onnet_minorChanged();
            }
        }
        partial void Onnet_minorChanging(int value);
        partial void Onnet_minorChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int net_build
        {
            get
            {
                return _net_build;
            }
            set
            {
                Onnet_buildChanging(value);
                ReportPropertyChanging("net_build");
                _net_build = StructuralObject.SetValidValue(value, "net_build");
                ReportPropertyChanged("net_build");
                Onnet_buildChanged();
            }
        }
        partial void Onnet_buildChanging(int value);
        partial void Onnet_buildChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> net_revision
        {
            get
            {
                return _net_revision;
            }
            set
            {
                Onnet_revisionChanging(value);
                ReportPropertyChanging("net_revision");
                _net_revision = StructuralObject.SetValidValue(value, "net_revision");
                ReportPropertyChanged("net_revision");
                Onnet_revisionChanged();
            }
        }
        partial void Onnet_revisionChanging(Nullable<int> value);
        partial void Onnet_revisionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int type
        {
            get
            {
                return _type;
            }
            set
            {
                OntypeChanging(value);
                ReportPropertyChanging("type");
                _type = StructuralObject.SetValidValue(value, "type");
                ReportPropertyChanged("type");
                OntypeChanged();
            }
        }
        partial void OntypeChanging(int value);
        partial void OntypeChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "version1", "version")]
        public version version
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.version1", "version").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.version1", "version").Value = value;
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<version> versionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.version1", "version");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<version>("tobiisoftwareupdateModel.version1", "version", value);
                }
            }
        }

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="version_licensing_information")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [System.Serializable()]
    public partial class version_licensing_information : EntityObject
    {
        private long _version_id;
        private string _licensing_information;

        #region Factory Method
    
        /// <summary>
        /// Create a new version_licensing_information object.
        /// </summary>
        /// <param name="version_id">Initial value of the version_id property.</param>
        /// <param name="licensing_information">Initial value of the licensing_information property.</param>
        public static version_licensing_information Createversion_licensing_information(global::System.Int64 version_id, global::System.String licensing_information)
        {
            version_licensing_information version_licensing_information = new version_licensing_information();
            version_licensing_information.version_id = version_id;
            version_licensing_information.licensing_information = licensing_information;
            return version_licensing_information;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long version_id
        {
            get
            {
                return _version_id;
            }
            set
            {
                if (_version_id != value)
                {
                    Onversion_idChanging(value);
                    ReportPropertyChanging("version_id");
                    _version_id = StructuralObject.SetValidValue(value, "version_id");
                    ReportPropertyChanged("version_id");
                    Onversion_idChanged();
                }
            }
        }
        partial void Onversion_idChanging(long value);
        partial void Onversion_idChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string licensing_information
        {
            get
            {
                return _licensing_information;
            }
            set
            {
                Onlicensing_informationChanging(value);
                ReportPropertyChanging("licensing_information");
                _licensing_information = StructuralObject.SetValidValue(value, false, "licensing_information");
                ReportPropertyChanged("licensing_information");
                Onlicensing_informationChanged();
            }
        }
        partial void Onlicensing_informationChanging(string value);
        partial void Onlicensing_informationChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_version_licensing_information_version_id", "version")]
        public version version
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_licensing_information_version_id", "version").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_licensing_information_version_id", "version").Value = value;
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<version> versionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_licensing_information_version_id", "version");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<version>("tobiisoftwareupdateModel.fk_version_licensing_information_version_id", "version", value);
                }
            }
        }

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="vip_contacts")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [System.Serializable()]
    public partial class vip_contacts : EntityObject
    {
        private string _culture;
        private string _email;
        private string _first_name;
        private long _id;
        private string _last_name;
        private string _salesforce_id;
        private string _serial_number;
        private bool _email_opt_out;
        private string _unique_id;
        private string _lead_source;
        private string _area_of_interest;
        private global::System.DateTime _time_stamp;
        private string _user_category;
        private string _registration_ip;

        #region Factory Method
    
        /// <summary>
        /// Create a new vip_contacts object.
        /// </summary>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="email_opt_out">Initial value of the email_opt_out property.</param>
        /// <param name="lead_source">Initial value of the lead_source property.</param>
        /// <param name="area_of_interest">Initial value of the area_of_interest property.</param>
        /// <param name="time_stamp">Initial value of the time_stamp property.</param>
        public static vip_contacts Createvip_contacts(global::System.Int64 id, global::System.Boolean email_opt_out, global::System.String lead_source, global::System.String area_of_interest, global::System.DateTime time_stamp)
        {
            vip_contacts vip_contacts = new vip_contacts();
            vip_contacts.id = id;
            vip_contacts.email_opt_out = email_opt_out;
            vip_contacts.lead_source = lead_source;
            vip_contacts.area_of_interest = area_of_interest;
            vip_contacts.time_stamp = time_stamp;
            return vip_contacts;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string culture
        {
            get
            {
                return _culture;
            }
            set
            {
                OncultureChanging(value);
                ReportPropertyChanging("culture");
                _culture = StructuralObject.SetValidValue(value, true, "culture");
                ReportPropertyChanged("culture");
                OncultureChanged();
            }
        }
        partial void OncultureChanging(string value);
        partial void OncultureChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string email
        {
            get
            {
                return _email;
            }
            set
            {
                OnemailChanging(value);
                ReportPropertyChanging("email");
                _email = StructuralObject.SetValidValue(value, true, "email");
                ReportPropertyChanged("email");
                OnemailChanged();
            }
        }
        partial void OnemailChanging(string value);
        partial void OnemailChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string first_name
        {
            get
            {
                return _first_name;
            }
            set
            {
                Onfirst_nameChanging(value);
                ReportPropertyChanging("first_name");
                _first_name = StructuralObject.SetValidValue(value, true, "first_name");
                ReportPropertyChanged("first_name");
                Onfirst_nameChanged();
            }
        }
        partial void Onfirst_nameChanging(string value);
        partial void Onfirst_nameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long id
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
        partial void OnidChanging(long value);
        partial void OnidChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string last_name
        {
            get
            {
                return _last_name;
            }
            set
            {
                Onlast_nameChanging(value);
                ReportPropertyChanging("last_name");
                _last_name = StructuralObject.SetValidValue(value, true, "last_name");
                ReportPropertyChanged("last_name");
                Onlast_nameChanged();
            }
        }
        partial void Onlast_nameChanging(string value);
        partial void Onlast_nameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string salesforce_id
        {
            get
            {
                return _salesforce_id;
            }
            set
            {
                Onsalesforce_idChanging(value);
                ReportPropertyChanging("salesforce_id");
                _salesforce_id = StructuralObject.SetValidValue(value, true, "salesforce_id");
                ReportPropertyChanged("salesforce_id");
                Onsalesforce_idChanged();
            }
        }
        partial void Onsalesforce_idChanging(string value);
        partial void Onsalesforce_idChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string serial_number
        {
            get
            {
                return _serial_number;
            }
            set
            {
                Onserial_numberChanging(value);
                ReportPropertyChanging("serial_number");
                _serial_number = StructuralObject.SetValidValue(value, true, "serial_number");
                ReportPropertyChanged("serial_number");
                Onserial_numberChanged();
            }
        }
        partial void Onserial_numberChanging(string value);
        partial void Onserial_numberChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool email_opt_out
        {
            get
            {
                return _email_opt_out;
            }
            set
            {
                Onemail_opt_outChanging(value);
                ReportPropertyChanging("email_opt_out");
                _email_opt_out = StructuralObject.SetValidValue(value, "email_opt_out");
                ReportPropertyChanged("email_opt_out");
                Onemail_opt_outChanged();
            }
        }
        partial void Onemail_opt_outChanging(bool value);
        partial void Onemail_opt_outChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string unique_id
        {
            get
            {
                return _unique_id;
            }
            set
            {
                Onunique_idChanging(value);
                ReportPropertyChanging("unique_id");
                _unique_id = StructuralObject.SetValidValue(value, true, "unique_id");
                ReportPropertyChanged("unique_id");
                Onunique_idChanged();
            }
        }
        partial void Onunique_idChanging(string value);
        partial void Onunique_idChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string lead_source
        {
            get
            {
                return _lead_source;
            }
            set
            {
                Onlead_sourceChanging(value);
                ReportPropertyChanging("lead_source");
                _lead_source = StructuralObject.SetValidValue(value, false, "lead_source");
                ReportPropertyChanged("lead_source");
                Onlead_sourceChanged();
            }
        }
        partial void Onlead_sourceChanging(string value);
        partial void Onlead_sourceChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string area_of_interest
        {
            get
            {
                return _area_of_interest;
            }
            set
            {
                Onarea_of_interestChanging(value);
                ReportPropertyChanging("area_of_interest");
                _area_of_interest = StructuralObject.SetValidValue(value, false, "area_of_interest");
                ReportPropertyChanged("area_of_interest");
                Onarea_of_interestChanged();
            }
        }
        partial void Onarea_of_interestChanging(string value);
        partial void Onarea_of_interestChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime time_stamp
        {
            get
            {
                return _time_stamp;
            }
            set
            {
                Ontime_stampChanging(value);
                ReportPropertyChanging("time_stamp");
                _time_stamp = StructuralObject.SetValidValue(value, "time_stamp");
                ReportPropertyChanged("time_stamp");
                Ontime_stampChanged();
            }
        }
        partial void Ontime_stampChanging(global::System.DateTime value);
        partial void Ontime_stampChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string user_category
        {
            get
            {
                return _user_category;
            }
            set
            {
                Onuser_categoryChanging(value);
                ReportPropertyChanging("user_category");
                _user_category = StructuralObject.SetValidValue(value, true, "user_category");
                ReportPropertyChanged("user_category");
                Onuser_categoryChanged();
            }
        }
        partial void Onuser_categoryChanging(string value);
        partial void Onuser_categoryChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string registration_ip
        {
            get
            {
                return _registration_ip;
            }
            set
            {
                Onregistration_ipChanging(value);
                ReportPropertyChanging("registration_ip");
                _registration_ip = StructuralObject.SetValidValue(value, true, "registration_ip");
                ReportPropertyChanged("registration_ip");
                Onregistration_ipChanged();
            }
        }
        partial void Onregistration_ipChanging(string value);
        partial void Onregistration_ipChanged();

        #endregion
    
    }

    #endregion
    
}
