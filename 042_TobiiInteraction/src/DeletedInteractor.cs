/*
 * Keeps a fixed record of an interactor that has been deleted, holding its id, parent id, window
 * id and bounds and marking itself as deleted. Two such records are equal when all four values
 * match, and both the hash code and the checksum data are built from those same values.
 */
using System;
using Tobii.Interaction.Client;

namespace Tobii.Interaction
{
    internal sealed class DeletedInteractor : Interactor, IEquatable<DeletedInteractor>
    {
        private readonly Rectangle _bounds;

        public DeletedInteractor(IInteractor interactor)
            : base(interactor.Id)
        {
            IsDeleted = true;
            ParentId = interactor.ParentId;
            WindowId = interactor.WindowId;
            // Bounds are read from the source interactor only once, here, and GetBounds then
            // returns this stored value without asking the source interactor again.
            _bounds = interactor.GetBounds();
        }

        protected override int GetAdditionalChecksumData()
        {
            // `*` binds tighter than `^`, so the base data is multiplied by 4049 and then XORed
            // with the value hash.
            return base.GetAdditionalChecksumData()*4049 ^ GetHashCode();
        }

        public override Rectangle GetBounds()
        {
            return _bounds;
        }

        public bool Equals(DeletedInteractor other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Id, parent, window and bounds are all compared.
            return object.Equals(Id, other.Id) && object.Equals(ParentId, other.ParentId)
                   && object.Equals(WindowId, other.WindowId) && _bounds.Equals(other._bounds);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            return obj is DeletedInteractor && Equals((DeletedInteractor)obj);
        }

        public override int GetHashCode()
        {
            // A null ParentId or WindowId hashes like an empty string, so null fields still
            // combine; each step multiplies by 397 before XORing in the next field.
            return ((((Id.GetHashCode()*397) ^ (ParentId?.GetHashCode() ?? string.Empty.GetHashCode()))*397)
                    ^ (WindowId?.GetHashCode() ?? string.Empty.GetHashCode()))*397 ^ _bounds.GetHashCode();
        }
    }
}
