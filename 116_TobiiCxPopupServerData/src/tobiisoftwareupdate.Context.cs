using System.Data.Objects;
using System.Data.EntityClient;

namespace Tobii.Cx.Popup.Server.Data.EntityFramework
{
    /// <summary>
    /// Unit of work over the tobiisoftwareupdateModel entity sets. Every constructor names the
    /// default container "tobiisoftwareupdateEntities", so set names passed below without a
    /// container prefix resolve against it. An instance tracks every entity it loads or adds, so
    /// keep it short-lived and confined to one thread, because ObjectContext does not synchronise
    /// access.
    /// </summary>
    public class tobiisoftwareupdateEntities : ObjectContext
    {
        #region Constructors

        /// <summary>
        /// Initializes a new tobiisoftwareupdateEntities object using the connection string found in the 'tobiisoftwareupdateEntities' section of the application configuration file.
        /// </summary>
        public tobiisoftwareupdateEntities() : base("name=tobiisoftwareupdateEntities", "tobiisoftwareupdateEntities")
        {
        }

        /// <summary>
        /// Initialize a new tobiisoftwareupdateEntities object.
        /// </summary>
        public tobiisoftwareupdateEntities(string connectionString) : base(connectionString, "tobiisoftwareupdateEntities")
        {
        }

        /// <summary>
        /// Initialize a new tobiisoftwareupdateEntities object.
        /// </summary>
        public tobiisoftwareupdateEntities(EntityConnection connection) : base(connection, "tobiisoftwareupdateEntities")
        {
        }

        #endregion
        #region ObjectSet Properties

        /// <summary>
        /// Backing field for the lazily created set. It stays null until the property is first
        /// read.
        /// </summary>
        private ObjectSet<software> _software;
        public ObjectSet<software> software
        {
            // The set is created on first read and then cached in the field, so every later read
            // returns the same ObjectSet instance. The string must equal the entity set name in
            // the model; a mismatch only throws at run time, on first access.
            get { return _software  ?? (_software = CreateObjectSet<software>("software")); }
        }

        private ObjectSet<software_before_uninstall_command> _software_before_uninstall_command;
        public ObjectSet<software_before_uninstall_command> software_before_uninstall_command
        {
            // Lazy and cached like the software set. The name must match the model's entity set
            // for software_before_uninstall_command.
            get { return _software_before_uninstall_command  ?? (_software_before_uninstall_command = CreateObjectSet<software_before_uninstall_command>("software_before_uninstall_command")); }
        }

        private ObjectSet<software_display_name> _software_display_name;
        public ObjectSet<software_display_name> software_display_name
        {
            // Same lazy pattern. Display names hang off software through
            // fk_Software_Display_Name_software_id.
            get { return _software_display_name  ?? (_software_display_name = CreateObjectSet<software_display_name>("software_display_name")); }
        }

        private ObjectSet<tobii_product_code> _tobii_product_code;
        public ObjectSet<tobii_product_code> tobii_product_code
        {
            // Same lazy pattern. Product codes relate to software through the
            // software_availability association rather than a foreign key named after a column.
            get { return _tobii_product_code  ?? (_tobii_product_code = CreateObjectSet<tobii_product_code>("tobii_product_code")); }
        }

        private ObjectSet<version> _version;
        public ObjectSet<version> version
        {
            // Same lazy pattern. Versions belong to a software row through fk_Version_software_id.
            get { return _version  ?? (_version = CreateObjectSet<version>("version")); }
        }

        private ObjectSet<version_before_uninstall_command> _version_before_uninstall_command;
        public ObjectSet<version_before_uninstall_command> version_before_uninstall_command
        {
            get { return _version_before_uninstall_command  ?? (_version_before_uninstall_command = CreateObjectSet<version_before_uninstall_command>("version_before_uninstall_command")); }
        }

        private ObjectSet<version_comment> _version_comment;
        public ObjectSet<version_comment> version_comment
        {
            get { return _version_comment  ?? (_version_comment = CreateObjectSet<version_comment>("version_comment")); }
        }

        private ObjectSet<software_after_install_command> _software_after_install_command;
        public ObjectSet<software_after_install_command> software_after_install_command
        {
            get { return _software_after_install_command  ?? (_software_after_install_command = CreateObjectSet<software_after_install_command>("software_after_install_command")); }
        }

        /// <summary>
        /// Same lazy pattern. Log rows are only written when SaveChanges runs on this context.
        /// </summary>
        private ObjectSet<software_update_log> _software_update_log;
        public ObjectSet<software_update_log> software_update_log
        {
            get { return _software_update_log  ?? (_software_update_log = CreateObjectSet<software_update_log>("software_update_log")); }
        }

        /// <summary>
        /// Same lazy pattern. The set name is plural here, unlike the others, and must stay exactly
        /// "vip_contacts" to match the model.
        /// </summary>
        private ObjectSet<vip_contacts> _vip_contacts;
        public ObjectSet<vip_contacts> vip_contacts
        {
            get { return _vip_contacts  ?? (_vip_contacts = CreateObjectSet<vip_contacts>("vip_contacts")); }
        }

        private ObjectSet<version_after_install_command> _version_after_install_command;
        public ObjectSet<version_after_install_command> version_after_install_command
        {
            get { return _version_after_install_command  ?? (_version_after_install_command = CreateObjectSet<version_after_install_command>("version_after_install_command")); }
        }

        private ObjectSet<software_after_uninstall_command> _software_after_uninstall_command;
        public ObjectSet<software_after_uninstall_command> software_after_uninstall_command
        {
            get { return _software_after_uninstall_command  ?? (_software_after_uninstall_command = CreateObjectSet<software_after_uninstall_command>("software_after_uninstall_command")); }
        }

        private ObjectSet<software_before_install_command> _software_before_install_command;
        public ObjectSet<software_before_install_command> software_before_install_command
        {
            get { return _software_before_install_command  ?? (_software_before_install_command = CreateObjectSet<software_before_install_command>("software_before_install_command")); }
        }

        private ObjectSet<version_after_uninstall_command> _version_after_uninstall_command;
        public ObjectSet<version_after_uninstall_command> version_after_uninstall_command
        {
            get { return _version_after_uninstall_command  ?? (_version_after_uninstall_command = CreateObjectSet<version_after_uninstall_command>("version_after_uninstall_command")); }
        }

        private ObjectSet<version_before_install_command> _version_before_install_command;
        public ObjectSet<version_before_install_command> version_before_install_command
        {
            get { return _version_before_install_command  ?? (_version_before_install_command = CreateObjectSet<version_before_install_command>("version_before_install_command")); }
        }

        private ObjectSet<software_install_close_application> _software_install_close_application;
        public ObjectSet<software_install_close_application> software_install_close_application
        {
            // Same lazy pattern. Rows name applications tied to a software row through
            // fk_software_install_close_application_software_id.
            get { return _software_install_close_application  ?? (_software_install_close_application = CreateObjectSet<software_install_close_application>("software_install_close_application")); }
        }

        private ObjectSet<version_depends_on_dotnet> _version_depends_on_dotnet;
        public ObjectSet<version_depends_on_dotnet> version_depends_on_dotnet
        {
            // Same lazy pattern. The string must match the model's entity set for
            // version_depends_on_dotnet.
            get { return _version_depends_on_dotnet  ?? (_version_depends_on_dotnet = CreateObjectSet<version_depends_on_dotnet>("version_depends_on_dotnet")); }
        }

        private ObjectSet<version_licensing_information> _version_licensing_information;
        public ObjectSet<version_licensing_information> version_licensing_information
        {
            // Same lazy pattern. The string must match the model's entity set for
            // version_licensing_information.
            get { return _version_licensing_information  ?? (_version_licensing_information = CreateObjectSet<version_licensing_information>("version_licensing_information")); }
        }

        #endregion
        #region AddTo Methods
    
        /// <summary>
        /// Deprecated Method for adding a new object to the software EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTosoftware(software software)
        {
            // Attaches the entity in the Added state. Nothing reaches the database until
            // SaveChanges; the set name must match the one used by the software property.
            base.AddObject("software", software);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the software_before_uninstall_command EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTosoftware_before_uninstall_command(software_before_uninstall_command software_before_uninstall_command)
        {
            // Same as AddTosoftware. The entity is inserted on the next SaveChanges and is tracked
            // by this context from here on.
            base.AddObject("software_before_uninstall_command", software_before_uninstall_command);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the software_display_name EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTosoftware_display_name(software_display_name software_display_name)
        {
            base.AddObject("software_display_name", software_display_name);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the tobii_product_code EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTotobii_product_code(tobii_product_code tobii_product_code)
        {
            base.AddObject("tobii_product_code", tobii_product_code);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the version EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToversion(version version)
        {
            // Adding a version also brings related objects already reachable from it into this
            // context.
            base.AddObject("version", version);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the version_before_uninstall_command EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToversion_before_uninstall_command(version_before_uninstall_command version_before_uninstall_command)
        {
            base.AddObject("version_before_uninstall_command", version_before_uninstall_command);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the version_comment EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToversion_comment(version_comment version_comment)
        {
            base.AddObject("version_comment", version_comment);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the software_after_install_command EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTosoftware_after_install_command(software_after_install_command software_after_install_command)
        {
            base.AddObject("software_after_install_command", software_after_install_command);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the software_update_log EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTosoftware_update_log(software_update_log software_update_log)
        {
            // The log row is persisted only by a later SaveChanges. If that save fails, the row
            // stays Added in this context.
            base.AddObject("software_update_log", software_update_log);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the vip_contacts EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTovip_contacts(vip_contacts vip_contacts)
        {
            // The name string must stay identical to the one in the vip_contacts property, or the
            // add fails at run time.
            base.AddObject("vip_contacts", vip_contacts);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the version_after_install_command EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToversion_after_install_command(version_after_install_command version_after_install_command)
        {
            base.AddObject("version_after_install_command", version_after_install_command);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the software_after_uninstall_command EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTosoftware_after_uninstall_command(software_after_uninstall_command software_after_uninstall_command)
        {
            base.AddObject("software_after_uninstall_command", software_after_uninstall_command);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the software_before_install_command EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTosoftware_before_install_command(software_before_install_command software_before_install_command)
        {
            base.AddObject("software_before_install_command", software_before_install_command);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the version_after_uninstall_command EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToversion_after_uninstall_command(version_after_uninstall_command version_after_uninstall_command)
        {
            base.AddObject("version_after_uninstall_command", version_after_uninstall_command);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the version_before_install_command EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToversion_before_install_command(version_before_install_command version_before_install_command)
        {
            base.AddObject("version_before_install_command", version_before_install_command);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the software_install_close_application EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddTosoftware_install_close_application(software_install_close_application software_install_close_application)
        {
            base.AddObject("software_install_close_application", software_install_close_application);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the version_depends_on_dotnet EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToversion_depends_on_dotnet(version_depends_on_dotnet version_depends_on_dotnet)
        {
            base.AddObject("version_depends_on_dotnet", version_depends_on_dotnet);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the version_licensing_information EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToversion_licensing_information(version_licensing_information version_licensing_information)
        {
            // Like the other AddTo methods, this is equivalent to calling Add on the matching
            // ObjectSet property.
            base.AddObject("version_licensing_information", version_licensing_information);
        }

        #endregion
    }
}
