/*
 * Describes a reflected member as a component-model property that is always writable, never
 * resettable and always serialized; subclasses supply its type, getter and setter.
 */
namespace Tobii.EyeX.Common.Design
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    internal abstract class MemberPropertyDescriptor : PropertyDescriptor
    {
        private readonly MemberInfo _member;

        /// <summary>
        /// The member's name and all its attributes, inherited ones included, become the
        /// descriptor's name and attributes.
        /// </summary>
        protected MemberPropertyDescriptor(MemberInfo member)
            : base(member.Name, (Attribute[])member.GetCustomAttributes(typeof(Attribute), true))
        {
            this._member = member;
        }

        public override Type ComponentType => this._member.DeclaringType;

        public override bool IsReadOnly => false;

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var other = obj as MemberPropertyDescriptor;
            // Two descriptors are equal when they wrap the same member, which matches GetHashCode
            // hashing that member.
            return other != null && other._member.Equals(this._member);
        }

        public override int GetHashCode()
        {
            return this._member.GetHashCode();
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }
    }
}
