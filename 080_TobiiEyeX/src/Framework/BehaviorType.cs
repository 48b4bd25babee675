namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the type of behavior.
    /// </summary>
    /// <remarks>
    /// Used when requesting behaviors from the EyeX Engine.
    /// </remarks>
    /// <seealso cref="Context.CreateInteractorSnapshot(string, string, QueryHandler, AsyncDataHandler)"/>
    [System.CLSCompliant(true)]
    public enum BehaviorType
    {
        /// <summary>
        /// Fixation point of the eyes on the screen, represented by X- and Y-coordinates. 
        /// </summary>
        /// <remarks>
        ///  <para>An event with this type of behavior contains these enums:
        ///   <list type="bullet">
        ///    <item><description><see cref="GazePointDataEvent.Type"/> </description></item>
        ///    <item><description><see cref="GazePointDataEvent.Timestamp"/> </description></item>
        ///    <item><description><see cref="GazePointDataEvent.X"/> </description></item>
        ///    <item><description><see cref="GazePointDataEvent.Y"/> </description></item>
        ///   </list>
        ///  </para>
        ///  <para>
        ///  The X- and Y-coordinates are relative to the primary monitor.
        ///  The origin is in the top left corner of the primary monitor,
        ///  and the coordinates are by default expressed in the desktop coordinate system.
        ///  In case monitors are configured in a way that leaves holes in the desktop coordinate space
        ///  with coordinates below zero, coordinates outside the primary monitor area are possible.
        ///  </para>The X- and Y- coordinates can contain any values in the interval [-x,2*x+x],
        ///  where X and Y are the primary monitor width and height.
        ///  <para>
        /// When the user has temporarily left the screen, the client will get data events
        /// with the value NaN for X and Y. Clients that are generating feedback should clear
        /// feedback when NaN data is received.
        ///  </para>
        /// </remarks>
        GazePointData = 1,

        /// <summary>
        /// Position of the eyes in 3D space.
        /// </summary>
        /// <remarks>
        ///  <para>An event of this type of behavior contains these enums:
        ///   <list type="bullet">
        ///    <item><description><see cref="EyePositionDataEvent.Type"/> </description></item>
        ///    <item><description><see cref="EyePositionDataEvent.Timestamp"/> </description></item>
        ///    <item><description><see cref="EyePositionDataEvent.LeftEye"/> </description></item>
        ///    <item><description><see cref="EyePositionDataEvent.RightEye"/> </description></item>
        ///   </list>
        ///  </para>
        ///  <para>
        /// The eye position is represented in two ways: in metrical units and in normalized values.
        /// The metric units are expressed in the track box coordinate system,
        /// which has its origin at the center of the screen, an X&#160;value increasing to the right,
        /// a Y&#160;value increasing upwards, and a Z&#160;value increasing in front of the screen.
        ///  </para>
        ///  <para>
        /// The normalized units are expressed in the track box coordinate system, which has its origin
        /// at the center of the screen and with a normalized (i.e. bounded by 0 and 1) interpretation of
        /// X, Y, and Z&#160;values (X&#160;will be 0 at left of screen and 1 at right of screen). The normalized values
        /// might be useful for clients who want to determine where a user is in relation to
        /// the screen, but who don't need to know the exact position values.
        ///  </para>
        ///  <para>
        /// The units will have values [-x, x], [-y, y], [-z, z], where X, Y, Z is the size of the track box
        /// (i.e. the space in which the device has been validated for tracking). The normalized values will
        /// all be in the range [0, 1], where 0 corresponds to the origin of the trackbox coordinate system
        /// and 1 corresponds to its end points. The origin is the middle of the screen.
        /// 
        /// Notice that there are four extreme points of the track box that
        /// completely define its dimensions:
        /// A Leftmost point where x == -width/2,y == 0,  z== 0
        /// B Rightmost point where x == width/2, y == 0, z == 0
        /// C Upmost point where y == -height/2,  x == 0, z== 0
        /// D Downmost point where y == height/2, x == 0, z== 0
        /// E Frontmost point where z == -depth/2, x == 0, y == 0.
        /// F Backmost point where z == depth/2, x == 0, y == 0.
        ///  </para>
        ///  <para>
        /// In the normalized coordinate system, these points correspond to
        /// A where x == 0, y = 0.5,  z= 0
        /// B where x == 1, y == 0.5, z == 0
        /// C where x == 0.5,  y == 0, z= 0
        /// D where x == 0.5, y == 1, z == 0
        /// E where x == 0.5, y == 0.5, z == 0.5
        /// F where x == 0.5, y == 0.5, z == 1
        ///  </para>
        /// </remarks>
        EyePositionData = 2,

        /// <summary>
        /// Is the user's gaze pointing at one of the screens or not.
        /// </summary>
        /// <remarks>
        ///  <para>An event of this type of behavior contains these enums:
        ///   <list type="bullet">
        ///     <item><description><see cref="GazeAwareEvent.EventType"/> </description></item>
        ///     <item><description><see cref="GazeAwareEvent.Timestamp"/> </description></item>
        ///     <item><description><see cref="GazeAwareEvent.IsWithinScreenBounds"/> </description></item>
        ///   </list>
        ///  </para>
        /// </remarks>
        GazeAware = 3,

        /// <summary>
        /// Information about the activatable properties of the registered interactors.
        /// </summary>
        Activatable = 4,

        /// <summary>
        /// Information about the pannable properties of the registered interactors.
        /// </summary>
        Pannable = 5,

        /// <summary>
        /// Information about the fixation data of the registered interactors.
        /// </summary>
        FixationData = 6,

        /// <summary>
        /// Internal use only.
        /// </summary>
        Internal_RawGazeData = 10000000,

        /// <summary>
        /// Internal use only.
        /// </summary>
        Internal_Zoomable,

        /// <summary>
        /// Internal use only
        /// </summary>
        GazeDataDiagnostics
    }
}
