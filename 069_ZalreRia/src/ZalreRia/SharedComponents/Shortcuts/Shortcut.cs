/*
 * Base for the shortcut types. The constructor gives each instance a fresh Guid as its identity.
 * It also holds display flags and a list of executable applications, which accepts entries only
 * while DisplayMode is AppSpecific and is emptied when DisplayMode becomes Normal. Clone copies
 * the concrete type through reflection, then restores the Id and re-adds the applications through
 * the same validation.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZalreRia.SharedComponents.Shortcuts.Utilities.File;

namespace ZalreRia.SharedComponents.Shortcuts
{
    public abstract class Shortcut : IShortcut, ICloneable, IEquatable<IShortcut>
    {
        private readonly List<IFileInformation> _applications;

        private DisplayMode _displayMode;

        protected Shortcut()
        {
            Id = Guid.NewGuid();
            _applications = new List<IFileInformation>();
        }

        public Guid Id { get; private set; }

        public string Title { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsSticky { get; set; }

        public bool IsStatic { get; set; }

        public DisplayMode DisplayMode
        {
            get
            {
                return _displayMode;
            }
            set
            {
                _displayMode = value;
                // Switching to Normal drops every stored application, while the other modes keep
                // the list as it is.
                if (_displayMode == DisplayMode.Normal)
                {
                    ClearApplications();
                }
            }
        } 

        public IReadOnlyList<IFileInformation> Applications
        {
            get { return _applications; }
        }

        public bool AddApplication(IFileInformation application)
        {
            if(application == null || string.IsNullOrWhiteSpace(application.Path))
            {
                return false;
            }

            var fileExtension = application.Extension;
            var path = application.Path;
            // For a link file, its target path is what must exist. The target's extension replaces
            // the link's only when the link has a non-blank Extension and the target has one. The
            // link object itself is what gets stored.
            if(application.IsShortcut)
            {
                // If the lnk-file has an extension and the target has one as well, use the one of the target.
                if (!string.IsNullOrWhiteSpace(application.Extension) && Path.HasExtension(application.TargetPath))
                {
                    fileExtension = Path.GetExtension(application.TargetPath);
                }

                path = application.TargetPath;
            }

            // Only names ending in .exe, in any letter case, are accepted.
            if(string.IsNullOrWhiteSpace(fileExtension) || !fileExtension.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var exists = FileUtils.Exists(path, PathType.File);
            // A null result from FileUtils.Exists is treated the same as a missing file.
            if (!exists.HasValue || !exists.Value)
            {
                return false;
            }

            if(DisplayMode != DisplayMode.AppSpecific)
            {
                return false;
            }

            if(_applications.Contains(application))
            {
                return false;
            }

            _applications.Add(application);
            return true;
        }

        public void AddApplications(IEnumerable<IFileInformation> applications)
        {
            // Each entry goes through AddApplication, so invalid, duplicate and out-of-mode
            // entries are skipped without notice. A null sequence throws in the foreach.
            foreach (var app in applications)
            {
                AddApplication(app);
            }
        }

        public bool RemoveApplication(IFileInformation application)
        {
            return _applications.Remove(application);
        }

        public void ClearApplications()
        {
            _applications.Clear();
        }

        public virtual bool Equals(IShortcut other)
        {
            return Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a FileShortcut and a KeyShortcut sharing
            // one Id are never equal through this path.
            if (obj.GetType() != GetType()) return false;
            return Equals((IShortcut)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public object Clone()
        {
            try
            {
                var type = this.GetType();
                // The concrete type needs a public parameterless constructor, which gives the copy
                // a new Id. Any failure in this block yields null.
                dynamic target = Activator.CreateInstance(type);
                foreach (var property in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                {
                    var targetObj = type.GetProperty(property.Name);
                    if (targetObj != null)
                    {
                        object propertyValue = property.GetValue(this);
                        // Only properties with a public setter are copied, so Id and Applications
                        // are skipped. Values are assigned as they are, so reference-typed ones
                        // such as the key list are shared with the original.
                        if (targetObj.GetSetMethod() != null)
                        {
                            targetObj.SetValue(target, propertyValue, null);
                        }
                    }
                }

                // Fix for Id change due to void constructor.
                target.Id = this.Id;

                // Fix for Applications read-only property.
                target.AddApplications(this.Applications);

                // The applications were re-added after all other properties, so the copied
                // DisplayMode decides whether any are accepted. Each one is checked again,
                // including for file existence.
                return target;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
