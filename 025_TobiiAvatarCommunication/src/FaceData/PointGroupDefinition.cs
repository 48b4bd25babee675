/*
 * Describes one landmark group number and the point indexes it contains, used to build the default
 * point set.
 */
namespace Tobii.AvatarCommunication.FaceData
{
    internal class PointGroupDefinition
    {
        public int Number { get; private set; }

        public int[] Indexes { get; private set; }

        public PointGroupDefinition(int number)
        {
            Number = number;
        }

        /// <summary>
        /// Returns this so a group can be created and filled in one expression. Indexes stays null
        /// until this is called.
        /// </summary>
        public PointGroupDefinition Init(params int[] index)
        {
            Indexes = index;
            return this;
        }
    }
}
