/*
 * Entity classes for an Entity Framework ObjectContext model: a software version record and its
 * after-install and after-uninstall command records. Each scalar property setter passes its value
 * through StructuralObject.SetValidValue between ReportPropertyChanging and ReportPropertyChanged,
 * so the context's change tracker sees every write. Relationship properties keep no fields of
 * their own; they go through the entity's RelationshipManager, which stores both ends of each
 * association. A command entity's version property and the matching collection on version are two
 * views of the same association, so a link set from either side shows up on the other.
 */
namespace Tobii.Cx.Popup.Server.Data
{
    using System;
    using System.ComponentModel;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Entity for one version row, keyed by id. DataContract IsReference=true lets the data
    /// contract serializer handle the cycles this type forms with its commands and with other
    /// versions, instead of following them forever.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="version")]
    public class version : EntityObject
    {
        /// <summary>
        /// Backing field for file_location; the setter rejects null, so after any assignment this
        /// holds a non-null string.
        /// </summary>
        private string _file_location;

        /// <summary>
        /// May be null; the setter allows it.
        /// </summary>
        private string _file_md5_sum;

        /// <summary>
        /// Entity key value; its setter skips writes that would not change it.
        /// </summary>
        private long _id;

        private string _install_argument;

        private string _install_command;

        /// <summary>
        /// Non-nullable flags; each defaults to false until a setter or Createversion assigns it.
        /// </summary>
        private bool _released;

        private bool _update_only_if_software_installed;

        private bool _run_uninstall_before_installer;

        private bool _requires_os_restart;

        private bool _requires_application_restart;

        /// <summary>
        /// The four parts of this version's own number; each may be null independently.
        /// </summary>
        private Nullable<int> _major;

        private Nullable<int> _minor;

        private Nullable<int> _build;

        private Nullable<int> _revision;

        /// <summary>
        /// A second, separate set of four nullable number parts, stored and tracked exactly like
        /// major to revision.
        /// </summary>
        private Nullable<int> _required_major;

        private Nullable<int> _required_minor;

        private Nullable<int> _required_build;

        private Nullable<int> _required_revision;

        /// <summary>
        /// Nullable flags, so they hold three states: true, false and null.
        /// </summary>
        private Nullable<bool> _redirect_logs;

        private Nullable<bool> _requires_cmd;
        
        
        /// <summary>
        /// Builds a detached version from the non-nullable members only; every nullable member and
        /// every relationship stays empty. Values go through the property setters, so a null
        /// file_location makes SetValidValue throw before the object is returned.
        /// </summary>
        public static version Createversion(string file_location, long id, bool released, bool update_only_if_software_installed, bool run_uninstall_before_installer, bool requires_os_restart, bool requires_application_restart)
        {
            // The initializer assigns in the listed order. With id 0 the id setter sees no change
            // and reports nothing, and _id stays 0.
            return new version
                       {
                           file_location = file_location, 
                           id = id, 
                           released = released, 
                           update_only_if_software_installed = update_only_if_software_installed, 
                           run_uninstall_before_installer = run_uninstall_before_installer, 
                           requires_os_restart = requires_os_restart, 
                           requires_application_restart = requires_application_restart
                       };
        }
        
        /// <summary>
        /// IsNullable=false here matches the false flag passed to SetValidValue in the setter.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string file_location
        {
            get
            {
                return this._file_location;
            }
            set
            {
                // Changing must come before the field write and Changed after it; the change
                // tracker expects this pairing to record the old and new values.
                this.ReportPropertyChanging("file_location");
                // With the false flag SetValidValue throws a ConstraintException on null, so the
                // field and the tracker never see a null value.
                this._file_location = StructuralObject.SetValidValue(value, false, "file_location");
                this.ReportPropertyChanged("file_location");
            }
        }

        /// <summary>
        /// IsNullable=true matches the true flag in the setter, so null is stored as given.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string file_md5_sum
        {
            get
            {
                return this._file_md5_sum;
            }
            set
            {
                this.ReportPropertyChanging("file_md5_sum");
                this._file_md5_sum = StructuralObject.SetValidValue(value, true, "file_md5_sum");
                this.ReportPropertyChanged("file_md5_sum");
            }
        }

        /// <summary>
        /// EntityKeyProperty=true marks id as the entity key, which the context uses to tell one
        /// version row from another.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long id
        {
            get
            {
                return this._id;
            }
            set
            {
                // Writes are skipped when the value is equal. Re-assigning the current key then
                // sends no change notice, so it does not look like a key change to the tracker.
                if (this._id != value)
                {
                    this.ReportPropertyChanging("id");
                    // This overload for long only passes the value through, since a long can never
                    // be null.
                    this._id = StructuralObject.SetValidValue(value, "id");
                    this.ReportPropertyChanged("id");
                }
            }
        }

        /// <summary>
        /// Nullable string; null passes through SetValidValue unchanged.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string install_argument
        {
            get
            {
                return this._install_argument;
            }
            set
            {
                this.ReportPropertyChanging("install_argument");
                this._install_argument = StructuralObject.SetValidValue(value, true, "install_argument");
                this.ReportPropertyChanged("install_argument");
            }
        }

        /// <summary>
        /// Nullable string, handled like install_argument.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string install_command
        {
            get
            {
                return this._install_command;
            }
            set
            {
                this.ReportPropertyChanging("install_command");
                this._install_command = StructuralObject.SetValidValue(value, true, "install_command");
                this.ReportPropertyChanged("install_command");
            }
        }

        /// <summary>
        /// Non-nullable flag, part of the set Createversion requires.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool released
        {
            get
            {
                return this._released;
            }
            set
            {
                // Unlike id, boolean setters report a change even when the new value equals the
                // old one.
                this.ReportPropertyChanging("released");
                this._released = StructuralObject.SetValidValue(value, "released");
                this.ReportPropertyChanged("released");
            }
        }

        /// <summary>
        /// Required flag set by Createversion; like the other boolean setters it reports on every
        /// write.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool update_only_if_software_installed
        {
            get
            {
                return this._update_only_if_software_installed;
            }
            set
            {
                this.ReportPropertyChanging("update_only_if_software_installed");
                this._update_only_if_software_installed = StructuralObject.SetValidValue(value, "update_only_if_software_installed");
                this.ReportPropertyChanged("update_only_if_software_installed");
            }
        }

        /// <summary>
        /// Required flag set by Createversion.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool run_uninstall_before_installer
        {
            get
            {
                return this._run_uninstall_before_installer;
            }
            set
            {
                this.ReportPropertyChanging("run_uninstall_before_installer");
                this._run_uninstall_before_installer = StructuralObject.SetValidValue(value, "run_uninstall_before_installer");
                this.ReportPropertyChanged("run_uninstall_before_installer");
            }
        }

        /// <summary>
        /// Required flag set by Createversion.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool requires_os_restart
        {
            get
            {
                return this._requires_os_restart;
            }
            set
            {
                this.ReportPropertyChanging("requires_os_restart");
                this._requires_os_restart = StructuralObject.SetValidValue(value, "requires_os_restart");
                this.ReportPropertyChanged("requires_os_restart");
            }
        }

        /// <summary>
        /// Required flag set by Createversion.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool requires_application_restart
        {
            get
            {
                return this._requires_application_restart;
            }
            set
            {
                this.ReportPropertyChanging("requires_application_restart");
                this._requires_application_restart = StructuralObject.SetValidValue(value, "requires_application_restart");
                this.ReportPropertyChanged("requires_application_restart");
            }
        }

        /// <summary>
        /// Nullable int; assigning null stores null and still raises both notifications.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> major
        {
            get
            {
                return this._major;
            }
            set
            {
                this.ReportPropertyChanging("major");
                this._major = StructuralObject.SetValidValue(value, "major");
                this.ReportPropertyChanged("major");
            }
        }

        /// <summary>
        /// Nullable part of this version's own number, tracked like major.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> minor
        {
            get
            {
                return this._minor;
            }
            set
            {
                this.ReportPropertyChanging("minor");
                this._minor = StructuralObject.SetValidValue(value, "minor");
                this.ReportPropertyChanged("minor");
            }
        }

        /// <summary>
        /// Nullable part of this version's own number, tracked like major.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> build
        {
            get
            {
                return this._build;
            }
            set
            {
                this.ReportPropertyChanging("build");
                this._build = StructuralObject.SetValidValue(value, "build");
                this.ReportPropertyChanged("build");
            }
        }

        /// <summary>
        /// Nullable part of this version's own number, tracked like major.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> revision
        {
            get
            {
                return this._revision;
            }
            set
            {
                this.ReportPropertyChanging("revision");
                this._revision = StructuralObject.SetValidValue(value, "revision");
                this.ReportPropertyChanged("revision");
            }
        }

        /// <summary>
        /// First of the required_* number parts; each is set and tracked on its own, with no check
        /// against the others or against major to revision.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> required_major
        {
            get
            {
                return this._required_major;
            }
            set
            {
                this.ReportPropertyChanging("required_major");
                this._required_major = StructuralObject.SetValidValue(value, "required_major");
                this.ReportPropertyChanged("required_major");
            }
        }

        /// <summary>
        /// Nullable, set independently of required_major.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> required_minor
        {
            get
            {
                return this._required_minor;
            }
            set
            {
                this.ReportPropertyChanging("required_minor");
                this._required_minor = StructuralObject.SetValidValue(value, "required_minor");
                this.ReportPropertyChanged("required_minor");
            }
        }

        /// <summary>
        /// Nullable, set independently of the other required_* parts.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> required_build
        {
            get
            {
                return this._required_build;
            }
            set
            {
                this.ReportPropertyChanging("required_build");
                this._required_build = StructuralObject.SetValidValue(value, "required_build");
                this.ReportPropertyChanged("required_build");
            }
        }

        /// <summary>
        /// Nullable, set independently of the other required_* parts.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> required_revision
        {
            get
            {
                return this._required_revision;
            }
            set
            {
                this.ReportPropertyChanging("required_revision");
                this._required_revision = StructuralObject.SetValidValue(value, "required_revision");
                this.ReportPropertyChanged("required_revision");
            }
        }

        /// <summary>
        /// Nullable bool; null, true and false are all stored and reported.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> redirect_logs
        {
            get
            {
                return this._redirect_logs;
            }
            set
            {
                this.ReportPropertyChanging("redirect_logs");
                this._redirect_logs = StructuralObject.SetValidValue(value, "redirect_logs");
                this.ReportPropertyChanged("redirect_logs");
            }
        }

        /// <summary>
        /// Nullable bool, handled like redirect_logs.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> requires_cmd
        {
            get
            {
                return this._requires_cmd;
            }
            set
            {
                this.ReportPropertyChanging("requires_cmd");
                this._requires_cmd = StructuralObject.SetValidValue(value, "requires_cmd");
                this.ReportPropertyChanged("requires_cmd");
            }
        }

        /// <summary>
        /// Single related software entity over fk_Version_software_id. XmlIgnore and SoapIgnore
        /// keep it out of XML and SOAP serialization, while DataMember keeps it in data contract
        /// serialization.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_Version_software_id", "software")]
        public software software
        {
            get
            {
                // Value is whatever the reference holds now. No Load call is made, so a software
                // that was never loaded or attached reads as null.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_Version_software_id", "software").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_Version_software_id", "software").Value = value;
            }
        }

        /// <summary>
        /// Gives access to the EntityReference object itself, for example to call Load or check
        /// IsLoaded. Browsable(false) hides it from property grids.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<software> softwareReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<software>("tobiisoftwareupdateModel.fk_Version_software_id", "software");
            }
            set
            {
                // A null assignment is ignored, so the existing reference stays. A non-null value
                // is attached to this entity through InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<software>("tobiisoftwareupdateModel.fk_Version_software_id", "software", value);
                }
            }
        }

        /// <summary>
        /// Related version_before_uninstall_command rows, one version to many, over
        /// fk_Version_Before_Uninstall_Command_version_id.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_Version_Before_Uninstall_Command_version_id", "version_before_uninstall_command")]
        public EntityCollection<version_before_uninstall_command> version_before_uninstall_command
        {
            get
            {
                // GetRelatedCollection returns the collection the RelationshipManager already
                // holds for this association end, so every read gives back the same live
                // collection.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<version_before_uninstall_command>("tobiisoftwareupdateModel.fk_Version_Before_Uninstall_Command_version_id", "version_before_uninstall_command");
            }
            set
            {
                // As with the references, null is ignored. A non-null collection is handed to
                // InitializeRelatedCollection instead of being stored in a field.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<version_before_uninstall_command>("tobiisoftwareupdateModel.fk_Version_Before_Uninstall_Command_version_id", "version_before_uninstall_command", value);
                }
            }
        }

        /// <summary>
        /// Related version_comment rows over fk_Version_comment_version_id, handled like the other
        /// collections.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_Version_comment_version_id", "version_comment")]
        public EntityCollection<version_comment> version_comment
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<version_comment>("tobiisoftwareupdateModel.fk_Version_comment_version_id", "version_comment");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<version_comment>("tobiisoftwareupdateModel.fk_Version_comment_version_id", "version_comment", value);
                }
            }
        }

        /// <summary>
        /// Inverse of version_after_install_command.version below. Adding a command here sets that
        /// command's version, and the reverse also holds.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_version_after_install_command_version_id", "version_after_install_command")]
        public EntityCollection<version_after_install_command> version_after_install_command
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<version_after_install_command>("tobiisoftwareupdateModel.fk_version_after_install_command_version_id", "version_after_install_command");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<version_after_install_command>("tobiisoftwareupdateModel.fk_version_after_install_command_version_id", "version_after_install_command", value);
                }
            }
        }

        /// <summary>
        /// Inverse of version_after_uninstall_command.version below, linked through
        /// fk_version_after_uninstall_command_version_id.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_version_after_uninstall_command_version_id", "version_after_uninstall_command")]
        public EntityCollection<version_after_uninstall_command> version_after_uninstall_command
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<version_after_uninstall_command>("tobiisoftwareupdateModel.fk_version_after_uninstall_command_version_id", "version_after_uninstall_command");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<version_after_uninstall_command>("tobiisoftwareupdateModel.fk_version_after_uninstall_command_version_id", "version_after_uninstall_command", value);
                }
            }
        }

        /// <summary>
        /// Related version_before_install_command rows over
        /// fk_version_before_install_command_version_id.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_version_before_install_command_version_id", "version_before_install_command")]
        public EntityCollection<version_before_install_command> version_before_install_command
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<version_before_install_command>("tobiisoftwareupdateModel.fk_version_before_install_command_version_id", "version_before_install_command");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<version_before_install_command>("tobiisoftwareupdateModel.fk_version_before_install_command_version_id", "version_before_install_command", value);
                }
            }
        }

        /// <summary>
        /// One end, "version1", of the version_dependencies association, which links version to
        /// version. version2 is the opposite end.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "version_dependencies", "version1")]
        public EntityCollection<version> version1
        {
            get
            {
                // The role name "version1" selects this end; swapping it with "version" in
                // version2 would swap what the two collections contain.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<version>("tobiisoftwareupdateModel.version_dependencies", "version1");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<version>("tobiisoftwareupdateModel.version_dependencies", "version1", value);
                }
            }
        }

        /// <summary>
        /// The opposite end, "version", of version_dependencies. If A is in B.version1, the
        /// RelationshipManager shows B in A.version2.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "version_dependencies", "version")]
        public EntityCollection<version> version2
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<version>("tobiisoftwareupdateModel.version_dependencies", "version");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<version>("tobiisoftwareupdateModel.version_dependencies", "version", value);
                }
            }
        }

        /// <summary>
        /// Single related version_depends_on_dotnet over the association named version1, which is
        /// distinct from the role name version1 used by the version_dependencies property above.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "version1", "version_depends_on_dotnet")]
        public version_depends_on_dotnet version_depends_on_dotnet
        {
            get
            {
                // Reads as null when nothing is loaded or attached for this reference.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version_depends_on_dotnet>("tobiisoftwareupdateModel.version1", "version_depends_on_dotnet").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version_depends_on_dotnet>("tobiisoftwareupdateModel.version1", "version_depends_on_dotnet").Value = value;
            }
        }

        /// <summary>
        /// EntityReference for version_depends_on_dotnet; null assignments are ignored as with
        /// softwareReference.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<version_depends_on_dotnet> version_depends_on_dotnetReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version_depends_on_dotnet>("tobiisoftwareupdateModel.version1", "version_depends_on_dotnet");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<version_depends_on_dotnet>("tobiisoftwareupdateModel.version1", "version_depends_on_dotnet", value);
                }
            }
        }

        /// <summary>
        /// Single related version_licensing_information over
        /// fk_version_licensing_information_version_id.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_version_licensing_information_version_id", "version_licensing_information")]
        public version_licensing_information version_licensing_information
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version_licensing_information>("tobiisoftwareupdateModel.fk_version_licensing_information_version_id", "version_licensing_information").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version_licensing_information>("tobiisoftwareupdateModel.fk_version_licensing_information_version_id", "version_licensing_information").Value = value;
            }
        }

        /// <summary>
        /// EntityReference for the licensing link; a null assignment is dropped.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<version_licensing_information> version_licensing_informationReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version_licensing_information>("tobiisoftwareupdateModel.fk_version_licensing_information_version_id", "version_licensing_information");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<version_licensing_information>("tobiisoftwareupdateModel.fk_version_licensing_information_version_id", "version_licensing_information", value);
                }
            }
        }
    }

    
    /// <summary>
    /// Entity for one command linked to a version through
    /// fk_version_after_install_command_version_id, keyed by its own id.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="version_after_install_command")]
    public class version_after_install_command : EntityObject
    {
        /// <summary>
        /// Entity key; its setter skips writes that would not change it.
        /// </summary>
        private long _id;

        /// <summary>
        /// Must not be null; the setter passes false to SetValidValue.
        /// </summary>
        private string _command;

        private string _arguments;

        /// <summary>
        /// Nullable int. This type stores it and reports changes but does not sort or check it.
        /// </summary>
        private Nullable<int> _order;

        /// <summary>
        /// Required flag set by the factory below.
        /// </summary>
        private bool _wait_for_exit;
        
        /// <summary>
        /// Sets only the key, the command and the flag; arguments and order stay null and no
        /// version is linked. A null command throws inside the command setter.
        /// </summary>
        public static version_after_install_command Createversion_after_install_command(long id, string command, bool wait_for_exit)
        {
            return new version_after_install_command
                       {
                           id = id, 
                           command = command, 
                           wait_for_exit = wait_for_exit
                       };
        }
        
        /// <summary>
        /// Key property, so equal writes are skipped as in version.id.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long id
        {
            get
            {
                return this._id;
            }
            set
            {
                // Skipping an equal value keeps a re-assignment of the same key from being
                // reported as a change.
                if (this._id != value)
                {
                    this.ReportPropertyChanging("id");
                    this._id = StructuralObject.SetValidValue(value, "id");
                    this.ReportPropertyChanged("id");
                }
            }
        }

        /// <summary>
        /// IsNullable=false matches the false flag in the setter.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string command
        {
            get
            {
                return this._command;
            }
            set
            {
                this.ReportPropertyChanging("command");
                // Throws a ConstraintException on null before the field or tracker change.
                this._command = StructuralObject.SetValidValue(value, false, "command");
                this.ReportPropertyChanged("command");
            }
        }

        /// <summary>
        /// Nullable string stored as given, including null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string arguments
        {
            get
            {
                return this._arguments;
            }
            set
            {
                this.ReportPropertyChanging("arguments");
                this._arguments = StructuralObject.SetValidValue(value, true, "arguments");
                this.ReportPropertyChanged("arguments");
            }
        }

        /// <summary>
        /// Nullable, so commands can exist without any order value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> order
        {
            get
            {
                return this._order;
            }
            set
            {
                this.ReportPropertyChanging("order");
                this._order = StructuralObject.SetValidValue(value, "order");
                this.ReportPropertyChanged("order");
            }
        }

        /// <summary>
        /// Non-nullable flag; every write is reported, even an equal one.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool wait_for_exit
        {
            get
            {
                return this._wait_for_exit;
            }
            set
            {
                this.ReportPropertyChanging("wait_for_exit");
                this._wait_for_exit = StructuralObject.SetValidValue(value, "wait_for_exit");
                this.ReportPropertyChanged("wait_for_exit");
            }
        }

        /// <summary>
        /// The owning version, on the many-to-one side of the association that
        /// version.version_after_install_command holds from the other end.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_version_after_install_command_version_id", "version")]
        public version version
        {
            get
            {
                // Null until the reference is loaded or a version is attached or assigned.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_after_install_command_version_id", "version").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_after_install_command_version_id", "version").Value = value;
            }
        }

        /// <summary>
        /// Gives access to the EntityReference itself; null assignments are ignored and non-null
        /// ones are attached through InitializeRelatedReference.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<version> versionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_after_install_command_version_id", "version");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<version>("tobiisoftwareupdateModel.fk_version_after_install_command_version_id", "version", value);
                }
            }
        }
    }

    
    /// <summary>
    /// Same shape and rules as version_after_install_command, but linked through
    /// fk_version_after_uninstall_command_version_id, so these rows fill
    /// version.version_after_uninstall_command instead.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="tobiisoftwareupdateModel", Name="version_after_uninstall_command")]
    public class version_after_uninstall_command : EntityObject
    {
        /// <summary>
        /// Entity key; equal writes are skipped.
        /// </summary>
        private long _id;

        /// <summary>
        /// Must not be null; SetValidValue is called with false.
        /// </summary>
        private string _command;

        private string _arguments;

        /// <summary>
        /// Nullable int; stored and reported only.
        /// </summary>
        private Nullable<int> _order;

        /// <summary>
        /// Required flag set by the factory below.
        /// </summary>
        private bool _wait_for_exit;
        
        /// <summary>
        /// Sets id, command and wait_for_exit only; a null command throws in the command setter.
        /// </summary>
        public static version_after_uninstall_command Createversion_after_uninstall_command(long id, string command, bool wait_for_exit)
        {
            return new version_after_uninstall_command
                       {
                           id = id, 
                           command = command, 
                           wait_for_exit = wait_for_exit
                       };
        }
        
        /// <summary>
        /// Key property; the change check below mirrors version.id.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long id
        {
            get
            {
                return this._id;
            }
            set
            {
                // An unchanged key sends no change notice.
                if (this._id != value)
                {
                    this.ReportPropertyChanging("id");
                    this._id = StructuralObject.SetValidValue(value, "id");
                    this.ReportPropertyChanged("id");
                }
            }
        }

        /// <summary>
        /// Non-nullable string, checked by SetValidValue with false.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string command
        {
            get
            {
                return this._command;
            }
            set
            {
                this.ReportPropertyChanging("command");
                this._command = StructuralObject.SetValidValue(value, false, "command");
                this.ReportPropertyChanged("command");
            }
        }

        /// <summary>
        /// Nullable string stored as given.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string arguments
        {
            get
            {
                return this._arguments;
            }
            set
            {
                this.ReportPropertyChanging("arguments");
                this._arguments = StructuralObject.SetValidValue(value, true, "arguments");
                this.ReportPropertyChanged("arguments");
            }
        }

        /// <summary>
        /// May stay null; nothing here orders commands by it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> order
        {
            get
            {
                return this._order;
            }
            set
            {
                this.ReportPropertyChanging("order");
                this._order = StructuralObject.SetValidValue(value, "order");
                this.ReportPropertyChanged("order");
            }
        }

        /// <summary>
        /// Required flag; every write is reported, even an equal one.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool wait_for_exit
        {
            get
            {
                return this._wait_for_exit;
            }
            set
            {
                this.ReportPropertyChanging("wait_for_exit");
                this._wait_for_exit = StructuralObject.SetValidValue(value, "wait_for_exit");
                this.ReportPropertyChanged("wait_for_exit");
            }
        }

        /// <summary>
        /// The owning version; assigning it adds this command to that version's
        /// version_after_uninstall_command collection.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("tobiisoftwareupdateModel", "fk_version_after_uninstall_command_version_id", "version")]
        public version version
        {
            get
            {
                // Reads as null until the reference is loaded or set.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_after_uninstall_command_version_id", "version").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_after_uninstall_command_version_id", "version").Value = value;
            }
        }

        /// <summary>
        /// Gives access to the EntityReference itself for Load or IsLoaded checks.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<version> versionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<version>("tobiisoftwareupdateModel.fk_version_after_uninstall_command_version_id", "version");
            }
            set
            {
                // Null is ignored, so the current reference stays attached.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<version>("tobiisoftwareupdateModel.fk_version_after_uninstall_command_version_id", "version", value);
                }
            }
        }
    }
}
