/// <summary>
/// Names the facial landmark groups and, within each group, the index of each landmark point.
/// FacialLandmarkId values restart at zero for every group, so an ID identifies a point only
/// together with its FacialLandmarkGroupId.
/// </summary>
public enum FacialLandmarkGroupId : int
{
    RightEye = 0,
    LeftEye,
    LeftEyebrow,
    RightEyebrow,
    Mouth,
    Jaw
}


/// <summary>
/// Several names share each number, so casting an int back or calling ToString on a value cannot
/// tell which group's name was meant. Compare by numeric index together with the group.
/// </summary>
public enum FacialLandmarkId : int
{
    RightEyeOuterCorner = 0,
    RightEyeInnerCorner = 1,
    RigthEyeUpperEyelid = 2,
    RightEyeLowerEyelid = 3,
    RightEyeCenter = 4,
    RightEyeTop = 5,
    RightEyeBottom = 6,

    LeftEyeInnerCorner = 0,
    LeftEyeOuterCorner = 1,
    LeftEyeUpperEyelid = 2,
    LeftEyeLowerEyelid = 3,
    LeftEyeCenter = 4,
    LeftEyeTop = 5,
    LeftEyeBottom = 6,

    LeftEyebrowInnerEnd = 0,
    LeftEyebrowOuterEnd = 1,
    LeftEyebrowCenter = 2,

    RightEyebrowOuterEnd = 0,
    RightEyebrowInnerEnd = 1,
    RightEyebrowCenter = 2,

    MouthLeftCorner = 0,
    MouthRightCorner = 1,
    MouthUpperLipMiddleOfLeftHalf = 2,
    MouthUpperLipMiddleOfRightHalf = 3,
    MouthLowerLipMiddleOfLeftHalf = 4,
    MouthLowerLipMiddleOfRightHalf = 5,
    MouthLowerLipCenter = 6,
    MouthUpperLipCenter = 7,
    MouthUpperLipRightGKPoint = 8,
    MouthUpperLipLeftGKPoint = 9,
    MouthUpperLipBottomCenter = 10,
    MouthLowerLipTopCenter = 11,

    JawMiddlePoint = 0,
    JawRightPoint = 1,
    JawLeftPoint = 2
}
