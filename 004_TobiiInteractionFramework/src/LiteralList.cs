/*
 * Holds a fixed table of 151 strings in one public static array, filled once by the static
 * constructor, so each string is identified by its array index. Entries include field names, the
 * names of several enums in this namespace and their members, a lone "." separator, and dotted
 * paths that grow out of shorter entries. Because some texts occur twice, an index, not the text,
 * is what identifies an entry.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Tobii.Interaction.Framework
{
	public class LiteralList
	{
		/// <summary>
		/// The length 151 must equal the highest assigned index plus one. An assignment past the
		/// end throws IndexOutOfRangeException inside the static constructor, and the runtime
		/// reports that as TypeInitializationException on first use. Every slot from 0 to 150 is
		/// assigned below, so none is null. The field is not readonly, so any code can replace the
		/// array or an element.
		/// </summary>
		public static string[] Values = new string[151];

		/// <summary>
		/// Because this constructor is declared explicitly, the runtime runs it once, before Values
		/// is first read, so first readers see the whole table.
		/// </summary>
		static LiteralList()
		{
			LiteralList.Values[0] = "Header";
			LiteralList.Values[1] = "Body";
			LiteralList.Values[2] = "Id";
			LiteralList.Values[3] = "ProcessId";
			LiteralList.Values[4] = "AgentId";
			LiteralList.Values[5] = "TargetProcessId";
			LiteralList.Values[6] = "ClientMode";
			LiteralList.Values[7] = "Type";
			LiteralList.Values[8] = "Timestamp";
			LiteralList.Values[9] = "Data";
			LiteralList.Values[10] = "Parameters";
			LiteralList.Values[11] = "X";
			LiteralList.Values[12] = "Y";
			LiteralList.Values[13] = "Z";
			LiteralList.Values[14] = "Uri";
			LiteralList.Values[15] = "Bounds";
			// Index 16 spells the BoundsType enum name, and 17 and 18 spell its two member names
			// exactly.
			LiteralList.Values[16] = "BoundsType";
			LiteralList.Values[17] = "None";
			LiteralList.Values[18] = "Rectangular";
			LiteralList.Values[19] = "Top";
			LiteralList.Values[20] = "Left";
			LiteralList.Values[21] = "Right";
			LiteralList.Values[22] = "Bottom";
			LiteralList.Values[23] = "Width";
			LiteralList.Values[24] = "Height";
			LiteralList.Values[25] = "_RootId";
			LiteralList.Values[26] = "GlobalInteractorWindowId";
			LiteralList.Values[27] = "Mask";
			LiteralList.Values[28] = "MaskId";
			LiteralList.Values[29] = "MaskBounds";
			LiteralList.Values[30] = "_VWId";
			LiteralList.Values[31] = "_VW/";
			LiteralList.Values[32] = "MaskType";
			LiteralList.Values[33] = "RowCount";
			LiteralList.Values[34] = "ColumnCount";
			LiteralList.Values[35] = "GazePointDataMode";
			LiteralList.Values[36] = "GazePointDataEventType";
			// Indexes 37, 43, 44 and 48 also spell enum names from this namespace, as do 6, 91 and
			// 94 (ClientMode, ActionType, ConfigurationTool).
			LiteralList.Values[37] = "ActivatableEventType";
			LiteralList.Values[38] = "HasActivationFocus";
			LiteralList.Values[39] = "HasTentativeActivationFocus";
			LiteralList.Values[40] = "IsActivated";
			LiteralList.Values[41] = "IsTentativeFocusEnabled";
			LiteralList.Values[42] = "IsSmallItemDetectionEnabled";
			LiteralList.Values[43] = "FixationDataMode";
			LiteralList.Values[44] = "FixationDataEventType";
			LiteralList.Values[45] = "ActionDataEventType";
			LiteralList.Values[46] = "ActivationMissed";
			LiteralList.Values[47] = "HasGaze";
			LiteralList.Values[48] = "GazeAwareMode";
			LiteralList.Values[49] = "DelayTime";
			LiteralList.Values[50] = "Quality";
			LiteralList.Values[51] = "Noise";
			LiteralList.Values[52] = "InSaccade";
			LiteralList.Values[53] = "InFixation";
			LiteralList.Values[54] = "LeftEyePosition";
			LiteralList.Values[55] = "RightEyePosition";
			LiteralList.Values[56] = "LeftEyePositionNormalized";
			LiteralList.Values[57] = "RightEyePositionNormalized";
			LiteralList.Values[58] = "HasLeftEyePosition";
			LiteralList.Values[59] = "HasRightEyePosition";
			LiteralList.Values[60] = "HasHeadPosition";
			LiteralList.Values[61] = "HeadPosition";
			LiteralList.Values[62] = "HasHeadRotation";
			LiteralList.Values[63] = "HeadRotation";
			LiteralList.Values[64] = "HasHeadRotationX";
			LiteralList.Values[65] = "HasHeadRotationY";
			LiteralList.Values[66] = "HasHeadRotationZ";
			LiteralList.Values[67] = "FacesCount";
			LiteralList.Values[68] = "FaceOnePosition";
			LiteralList.Values[69] = "FaceTwoPosition";
			LiteralList.Values[70] = "Presence";
			LiteralList.Values[71] = "PanVelocityX";
			LiteralList.Values[72] = "PanVelocityY";
			LiteralList.Values[73] = "PanStepX";
			LiteralList.Values[74] = "PanStepY";
			LiteralList.Values[75] = "PanStepDuration";
			LiteralList.Values[76] = "PanHandsFree";
			LiteralList.Values[77] = "Profile";
			LiteralList.Values[78] = "PanDirectionsAvailable";
			LiteralList.Values[79] = "PeakVelocity";
			LiteralList.Values[80] = "AdaptVelocityToViewport";
			LiteralList.Values[81] = "MaxPanZoneRelativeSize";
			LiteralList.Values[82] = "MaxPanZoneSize";
			LiteralList.Values[83] = "PanZoneSize";
			LiteralList.Values[84] = "PannableEventType";
			LiteralList.Values[85] = "NonOccluding";
			LiteralList.Values[86] = "ZLinkedToWindow";
			LiteralList.Values[87] = "RequestType";
			LiteralList.Values[88] = "RequestId";
			LiteralList.Values[89] = "ErrorMessage";
			LiteralList.Values[90] = "Result";
			LiteralList.Values[91] = "ActionType";
			LiteralList.Values[92] = "StatePath";
			// Index 93 is a single dot, the same character that separates segments in the path
			// strings from 98 onward.
			LiteralList.Values[93] = ".";
			LiteralList.Values[94] = "ConfigurationTool";
			LiteralList.Values[95] = "ProfileName";
			LiteralList.Values[96] = "OldProfileName";
			LiteralList.Values[97] = "NumOfCalibrationPoints";
			// Each entry from 99 to 116 extends an earlier one with a dot and a segment. For
			// example, 98 "eyeTracking" plus ".info" gives 107, and 107 plus ".modelname" gives
			// 108. Casing is mixed and stored exactly as written.
			LiteralList.Values[98] = "eyeTracking";
			LiteralList.Values[99] = "eyeTracking.screenBounds";
			LiteralList.Values[100] = "eyeTracking.displaySize";
			LiteralList.Values[101] = "eyeTracking.state";
			LiteralList.Values[102] = "eyeTracking.profiles";
			LiteralList.Values[103] = "eyeTracking.currentprofile";
			LiteralList.Values[104] = "eyeTracking.currentprofile.name";
			LiteralList.Values[105] = "eyeTracking.currentprofile.trackedeyes";
			LiteralList.Values[106] = "eyeTracking.configurationStatus";
			LiteralList.Values[107] = "eyeTracking.info";
			LiteralList.Values[108] = "eyeTracking.info.modelname";
			LiteralList.Values[109] = "eyeTracking.info.serialnumber";
			LiteralList.Values[110] = "eyeTracking.info.generation";
			LiteralList.Values[111] = "eyeTracking.info.firmwareversion";
			LiteralList.Values[112] = "eyeTracking.info.hasfixeddisplayarea";
			LiteralList.Values[113] = "eyeTracking.info.ispowersavecapable";
			LiteralList.Values[114] = "eyeTracking.info.iswakeongazecapable";
			LiteralList.Values[115] = "eyeTracking.info.integrationtype";
			LiteralList.Values[116] = "eyeTracking.info.tobiieyexcontrollercoreversion";
			// Indexes 117 and 118 start with "engine.info", which has no entry of its own.
			LiteralList.Values[117] = "engine.info.version";
			LiteralList.Values[118] = "engine.info.internal";
			// Each capability takes three consecutive slots: its path at 120 + 3k, then ".enabled"
			// and ".availability". For example, headpose (k = 2) sits at 126, 127 and 128.
			LiteralList.Values[119] = "capabilities";
			LiteralList.Values[120] = "capabilities.gazeTracking";
			LiteralList.Values[121] = "capabilities.gazeTracking.enabled";
			LiteralList.Values[122] = "capabilities.gazeTracking.availability";
			LiteralList.Values[123] = "capabilities.presence";
			LiteralList.Values[124] = "capabilities.presence.enabled";
			LiteralList.Values[125] = "capabilities.presence.availability";
			LiteralList.Values[126] = "capabilities.headpose";
			LiteralList.Values[127] = "capabilities.headpose.enabled";
			LiteralList.Values[128] = "capabilities.headpose.availability";
			LiteralList.Values[129] = "capabilities.lowfreqheadposition";
			LiteralList.Values[130] = "capabilities.lowfreqheadposition.enabled";
			LiteralList.Values[131] = "capabilities.lowfreqheadposition.availability";
			LiteralList.Values[132] = "capabilities.lowfreqheadrotation";
			LiteralList.Values[133] = "capabilities.lowfreqheadrotation.enabled";
			LiteralList.Values[134] = "capabilities.lowfreqheadrotation.availability";
			LiteralList.Values[135] = "capabilities.multiplefaces";
			LiteralList.Values[136] = "capabilities.multiplefaces.enabled";
			LiteralList.Values[137] = "capabilities.multiplefaces.availability";
			LiteralList.Values[138] = "capabilities.faceid";
			LiteralList.Values[139] = "capabilities.faceid.enabled";
			LiteralList.Values[140] = "capabilities.faceid.availability";
			LiteralList.Values[141] = "status.gazeTracking";
			LiteralList.Values[142] = "userPresence";
			LiteralList.Values[143] = "status.faceid";
			LiteralList.Values[144] = "failedAction";
			LiteralList.Values[145] = "status.interaction.interactionModes";
			LiteralList.Values[146] = "eyeTracking.profileName";
			LiteralList.Values[147] = "engineVersion";
			// Indexes 148, 149 and 150 hold the same text as 106, 99 and 100. They are separate
			// slots, so a search by text finds the lower index first, and changing one copy leaves
			// the other as it was.
			LiteralList.Values[148] = "eyeTracking.configurationStatus";
			LiteralList.Values[149] = "eyeTracking.screenBounds";
			LiteralList.Values[150] = "eyeTracking.displaySize";
		}
	}
}
