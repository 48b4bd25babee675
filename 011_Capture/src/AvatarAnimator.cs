/*
 * Drives a loaded avatar from face-tracking data each frame. The singleton builds a staging object
 * turned 180 degrees about Y. DetachCurrentAndAttachNewAvatar finds the neck, head and eye bones
 * of each accepted avatar, poses its arms, offsets the stage, and then parents the avatar under
 * the stage. Each LateUpdate reads AvatarAnimationData from FacialLandmarksProvider, moves the
 * avatar, splits the head rotation between head and neck, and writes face blend shapes on every
 * kept skinned mesh. Gaze uses eyeLook blend shapes when a mesh has them; otherwise it rotates
 * pivots inserted above the eye bones.
 */
using System;
using System.Collections.Generic;
using Tobii.AvatarCommunication.FaceData;
using ReadyPlayerMe.AvatarLoader;
using UnityEngine;

public class AvatarAnimator : MonoBehaviour
{

    /// <summary>
    /// Set by the first instance's Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static AvatarAnimator Instance { get; private set; }
    /// <summary>
    /// Share of the tracked head rotation given to the head bone on full-body avatars; the neck
    /// gets the rest, so 0.5 gives each half.
    /// </summary>
    [Range(0.0f,1.0f)]
    public float FullBodyHeadVsNeckRotWeight = 0.50f;

    private GameObject avatar;
    /// <summary>
    /// Set per avatar from metadata before bones are searched, because it picks the bone paths, the
    /// arm pose and the head/neck split.
    /// </summary>
    private bool isFullBody = false;
    private Transform avatarStagingTransform;

    private Transform headTransform;
    private Transform neckTransform;
    private Transform rightEyeTransform;
    private Transform leftEyeTransform;

    /// <summary>
    /// World rotations of the eye pivots when the bones were found; RotateEyeTransforms composes
    /// each gaze rotation onto these.
    /// </summary>
    private Quaternion rightEyeRotationOriginal = Quaternion.identity;
    private Quaternion leftEyeRotationOriginal = Quaternion.identity;

    private Transform _mainCameraTransform;
    /// <summary>
    /// Refilled per avatar and kept only with meshes, since BlendShapeExists reads sharedMesh
    /// without a null check.
    /// </summary>
    private List<SkinnedMeshRenderer> skinnedMeshRenderers = new List<SkinnedMeshRenderer>();

    /// <summary>
    /// Per-eye rotations, the fallback gaze and the eight gaze weights are smoothed across frames
    /// rather than set directly.
    /// </summary>
    private SmoothRotation leftEyeRotation = new SmoothRotation(0.06f);
    private SmoothRotation rightEyeRotation = new SmoothRotation(0.06f);
    private SmoothRotation fallbackEyeRotation = new SmoothRotation(0.5f);
    private SmoothFloat downLeft = new SmoothFloat(0.03f);
    private SmoothFloat upLeft = new SmoothFloat(0.03f);
    private SmoothFloat downRight = new SmoothFloat(0.03f);
    private SmoothFloat upRight = new SmoothFloat(0.03f);
    private SmoothFloat inLeft = new SmoothFloat(0.03f);
    private SmoothFloat outLeft = new SmoothFloat(0.03f);
    private SmoothFloat inRight = new SmoothFloat(0.03f);
    private SmoothFloat outRight = new SmoothFloat(0.03f);




    /// <summary>
    /// A duplicate returns before building a stage. The main camera is cached as the gaze target
    /// for the fallback eye direction.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        GameObject avatarStagingGameObject = new GameObject("AvatarStage");
        avatarStagingTransform = avatarStagingGameObject.transform;
        // The angle is set before parenting with worldPositionStays false, so the 180-degree turn
        // becomes the stage's rotation relative to this object.
        avatarStagingTransform.localEulerAngles = new Vector3(0, 180, 0);
        avatarStagingTransform.SetParent(gameObject.transform, false);

        _mainCameraTransform = Camera.main.transform;
    }

    /// <summary>
    /// Only the avatar reference is cleared; bone fields keep stale values, but LateUpdate stops
    /// while avatar is null.
    /// </summary>
    public bool DetachCurrentAvatar()
    {
        Destroy(avatar);
        avatar = null;

        return true;
    }

    /// <summary>
    /// Any current avatar is destroyed first, even when the new one is then rejected. Returns false
    /// for a null avatar, or when its bones are missing, in which case the new avatar is destroyed
    /// too.
    /// </summary>
    public bool DetachCurrentAndAttachNewAvatar(GameObject newAvatar, AvatarMetadata metaData)
    {
        if(avatar != null)
        {
            DetachCurrentAvatar();
        }

        if(newAvatar == null)
        {
            return false;
        }

        avatar = newAvatar;
        isFullBody = metaData.BodyType == BodyType.FullBody;
        if (FindBonesToAnimate())
        {
            // Renderers are collected only after the bones are confirmed.
            skinnedMeshRenderers.Clear();
            avatar.GetComponentsInChildren(skinnedMeshRenderers);
            skinnedMeshRenderers.RemoveAll(smr => smr?.sharedMesh == null);

            AdjustArms();
            // Runs before reparenting, so the offset is measured in the avatar's own unparented
            // placement.
            SetStageHeight();

            // Passing false keeps the avatar's local pose, so the stage supplies the 180-degree
            // turn and the height offset.
            avatar.transform.SetParent(avatarStagingTransform, false);
            avatar.SetActive(true);
        }
        else
        {
            DetachCurrentAvatar();
            return false;
        }


        return true;
    }

    /// <summary>
    /// Returns the origin while no avatar or head bone is present.
    /// </summary>
    public Vector3 GetAvatarHeadWorldPosition()
    {
        if (avatar == null || headTransform == null)
        {
            return Vector3.zero;
        }

        return headTransform.position;
    }

    /// <summary>
    /// Returns identity while no avatar or head bone is present.
    /// </summary>
    public Quaternion GetAvatarHeadWorldRotation()
    {
        if (avatar == null || headTransform == null)
        {
            return Quaternion.identity;
        }

        return headTransform.rotation;
    }

    /// <summary>
    /// Skips the frame when there is no avatar or no valid data from the provider.
    /// </summary>
    private void LateUpdate()
    {
        AvatarAnimationData animData = FacialLandmarksProvider.Instance?.AvatarAnimationData;
        if(avatar == null || animData == null || !animData.IsValid)
        {
            return;
        }

        avatar.transform.localPosition = animData.HeadPosition.Position;
        // Half-body avatars use 1, so the head takes the whole rotation and the neck stays at
        // identity.
        float hw = isFullBody ? FullBodyHeadVsNeckRotWeight : 1.0f;
        headTransform.localRotation = Quaternion.Slerp(Quaternion.identity, animData.HeadPosition.Rotation, hw);
        neckTransform.localRotation = Quaternion.Slerp(Quaternion.identity, animData.HeadPosition.Rotation, 1-hw);


        // Fallback when tracked eye rotation is missing or landmarks are disabled. A gaze toward
        // the camera is written into the filtered eye centres, so the blend-shape mapping below
        // runs on it unchanged.
        if (!animData.EyeRotationIsValid || FacialLandmarksProvider.Instance == null || !FacialLandmarksProvider.Instance.UseEyePositionLandmarks)
        {
            Quaternion cameraLookRotation = Quaternion.LookRotation(_mainCameraTransform.position - headTransform.position);
            // InverseLerp clamps to 0..1: pitch spans head pitch -30 to +150, and yaw spans head
            // yaw ±90, so a camera straight ahead in yaw gives ry 0.5.
            float rx = Mathf.InverseLerp(headTransform.rotation.eulerAngles.x - 30, headTransform.rotation.eulerAngles.x + 150.0f, cameraLookRotation.eulerAngles.x);
            float ry = Mathf.InverseLerp(headTransform.rotation.eulerAngles.y - 90, headTransform.rotation.eulerAngles.y + 90.0f, cameraLookRotation.eulerAngles.y);
            animData.LeftEyePositionRotation.CenterXFiltered.Update(ry, 0.50f);
            animData.RightEyePositionRotation.CenterXFiltered.Update(ry, 0.50f);
            // Keeps a quarter of the vertical offset from 0.5; for example, rx 0.9 gives 0.6.
            animData.LeftEyePositionRotation.CenterYFiltered.Update(Mathf.Lerp(0.5f, rx, 0.25f), 0.50f);
            animData.RightEyePositionRotation.CenterYFiltered.Update(Mathf.Lerp(0.5f, rx, 0.25f), 0.50f);
        }


        // Vertical centre 0.6 is neutral; 0.8 is full up and 0.4 is full down. For example, 0.7
        // gives up 0.5 and down 0.
        float targetUpLeft = Mathf.InverseLerp(0.6f, 0.8f, animData.LeftEyePositionRotation.CenterYFiltered);
        float targetDownLeft = Mathf.InverseLerp(0.6f, 0.4f, animData.LeftEyePositionRotation.CenterYFiltered);

        float targetUpRight = Mathf.InverseLerp(0.6f, 0.8f, animData.RightEyePositionRotation.CenterYFiltered);
        float targetDownRight = Mathf.InverseLerp(0.6f, 0.4f, animData.RightEyePositionRotation.CenterYFiltered);

        // Horizontal centre 0.5 is neutral. For the left eye, values above 0.5 drive "in".
        float targetInLeft = Mathf.InverseLerp(0.5f, 0.7f, animData.LeftEyePositionRotation.CenterXFiltered);
        float targetOutLeft = Mathf.InverseLerp(0.5f, 0.3f, animData.LeftEyePositionRotation.CenterXFiltered);

        // The mapping is mirrored for the right eye: values above 0.5 drive "out".
        float targetOutRight = Mathf.InverseLerp(0.5f, 0.7f, animData.RightEyePositionRotation.CenterXFiltered);
        float targetInRight = Mathf.InverseLerp(0.5f, 0.3f, animData.RightEyePositionRotation.CenterXFiltered);

        upLeft.Update(targetUpLeft);
        downLeft.Update(targetDownLeft);
        upRight.Update(targetUpRight);
        downRight.Update(targetDownRight);

        inLeft.Update(targetInLeft);
        outLeft.Update(targetOutLeft);
        outRight.Update(targetOutRight);
        inRight.Update(targetInRight);


        // Becomes true when any mesh has eyeLookDownLeft; no other eye shape is checked.
        bool hasEyeShapes = false;
        foreach (var smr in skinnedMeshRenderers)
        {
            // Scaled by 0.01 here and by 100 in SetBlendShapeWeight, so the weight written equals
            // ValueNorm. The smoothed gaze values, which run 0..1, end up as weights of 0..1.
            SetBlendShapeWeight(smr, "jawOpen", animData.MouthOpen.ValueNorm * 0.01f);
            SetBlendShapeWeight(smr, "mouthOpen", animData.MouthOpen.ValueNorm * 0.01f);
            SetBlendShapeWeight(smr, "browInnerUp", animData.EyebrowsRaised.ValueNorm * 0.01f);
            SetBlendShapeWeight(smr, "jawRight", animData.JawRight.ValueNorm * 0.01f);
            // Negated, so a positive JawRight value gives jawLeft a negative weight.
            SetBlendShapeWeight(smr, "jawLeft", -animData.JawRight.ValueNorm * 0.01f);
            SetBlendShapeWeight(smr, "mouthSmile", animData.Smile.ValueNorm * 0.01f);
            SetBlendShapeWeight(smr, "eyeBlinkLeft", animData.LeftEyeClosed.ValueNorm * 0.01f);
            SetBlendShapeWeight(smr, "eyeBlinkRight", animData.RightEyeClosed.ValueNorm * 0.01f);
            SetBlendShapeWeight(smr, "mouthPucker", animData.MouthWidth.ValueNorm * 0.01f);
            hasEyeShapes = hasEyeShapes || BlendShapeExists(smr, "eyeLookDownLeft", out int _);
            SetBlendShapeWeight(smr, "eyeLookDownLeft", downLeft*0.01f);
            SetBlendShapeWeight(smr, "eyeLookDownRight", downRight * 0.01f);
            SetBlendShapeWeight(smr, "eyeLookUpLeft", upLeft * 0.01f);
            SetBlendShapeWeight(smr, "eyeLookUpRight", upRight * 0.01f);
            SetBlendShapeWeight(smr, "eyeLookInLeft", inLeft * 0.01f);
            SetBlendShapeWeight(smr, "eyeLookOutRight", outRight * 0.01f);
            SetBlendShapeWeight(smr, "eyeLookOutLeft", outLeft * 0.01f);
            SetBlendShapeWeight(smr, "eyeLookInRight", inRight * 0.01f);

        }

        if(!hasEyeShapes)
        {
            RotateEyeTransforms(animData);
        }
    }

    /// <summary>
    /// The fallback smoother is forced to the tracked left-eye rotation, so switching into fallback
    /// starts from the last tracked rotation.
    /// </summary>
    private void RotateEyeTransforms(AvatarAnimationData animData)
    {
        Quaternion leftEyeRotQuat = animData.LeftEyePositionRotation.RotationRelativeToHead;
        Quaternion rightEyeRotQuat = animData.RightEyePositionRotation.RotationRelativeToHead;

        // If no valid eye rotations are found, animate using head-rotation vs camera
        if (!animData.EyeRotationIsValid || FacialLandmarksProvider.Instance == null || !FacialLandmarksProvider.Instance.UseEyePositionLandmarks)
        {
            // Looks from the head toward the camera, then turns the result 180 degrees about Y.
            var rot = Quaternion.LookRotation((_mainCameraTransform.position - headTransform.position)) * Quaternion.Euler(0, -180, 0);

            fallbackEyeRotation.Update(rot);
            leftEyeRotQuat = rightEyeRotQuat = (Quaternion)fallbackEyeRotation;
        }
        else
        {
            fallbackEyeRotation.ForceValue(leftEyeRotQuat);
        }

        // Composes the original pivot rotation, the eye's rotation relative to the head and a
        // 180-degree Y turn. The result is smoothed and assigned as a world rotation.
        leftEyeRotation.Update(leftEyeRotationOriginal * leftEyeRotQuat * Quaternion.Euler(0, 180, 0));
        leftEyeTransform.rotation = (Quaternion) leftEyeRotation;

        rightEyeRotation.Update(rightEyeRotationOriginal * rightEyeRotQuat * Quaternion.Euler(0, 180, 0));
        rightEyeTransform.rotation = (Quaternion)rightEyeRotation;
    }

    /// <summary>
    /// Succeeds only when the neck, head and both eye pivots exist. The eye smoothers are reset to
    /// the new originals so no rotation carries over from a previous avatar.
    /// </summary>
    private bool FindBonesToAnimate()
    {
        neckTransform = avatar.transform.Find(NeckTransformName());
        // The neck path ends in '/', so this resolves to ".../Neck/Head".
        headTransform = avatar.transform.Find(NeckTransformName() + "Head");

        // CreatePivot returns null for a missing eye bone, so the check below returns false.
        rightEyeTransform = CreatePivot(avatar.transform.Find(NeckTransformName() + "Head/RightEye"));
        rightEyeRotationOriginal = rightEyeTransform?.rotation ?? Quaternion.identity;
        rightEyeRotation.ForceValue(rightEyeRotationOriginal);

        leftEyeTransform = CreatePivot(avatar.transform.Find(NeckTransformName() + "Head/LeftEye"));
        leftEyeRotationOriginal = leftEyeTransform?.rotation ?? Quaternion.identity;
        leftEyeRotation.ForceValue(leftEyeRotationOriginal);

        return neckTransform != null && headTransform != null && rightEyeTransform != null && leftEyeTransform != null;
    }

    /// <summary>
    /// Inserts a new object between the bone and its parent at the bone's local position with
    /// identity local rotation. Rotating the pivot then leaves the bone's own local rotation
    /// untouched.
    /// </summary>
    private Transform CreatePivot(Transform t)
    {
        if (t == null)
        {
            return null;
        }
        Transform pivot = (new GameObject(t.name + "Pivot")).transform;
        pivot.parent = t.parent;
        pivot.localPosition = t.localPosition;
        pivot.localRotation = Quaternion.identity;
        t.parent = pivot;
        return pivot;
    }

    /// <summary>
    /// The weight is expected in 0..1 and scaled to Unity's percentage; names the mesh lacks are
    /// skipped.
    /// </summary>
    private void SetBlendShapeWeight(SkinnedMeshRenderer smr, string blendshapeName, float wieghtNormalized)
    {
        if(BlendShapeExists(smr, blendshapeName, out int bsi))
        {
            smr.SetBlendShapeWeight(bsi, wieghtNormalized * 100.0f);
        }
    }

    /// <summary>
    /// GetBlendShapeIndex yields -1 for a missing name.
    /// </summary>
    private bool BlendShapeExists(SkinnedMeshRenderer smr, string blendshapeName, out int blendShapeIndex)
    {
        blendShapeIndex = smr.sharedMesh.GetBlendShapeIndex(blendshapeName);
        return blendShapeIndex != -1;
    }

    /// <summary>
    /// Full-body avatars get fixed local angles on the spine and on both arms and forearms, applied
    /// only when all four arm bones are found. Half-body avatars have both hand bones moved to
    /// world (0, -10, 0).
    /// </summary>
    private void AdjustArms()
    {
        if (isFullBody)
        {
            var spine = avatar.transform.Find("Armature/Hips/Spine");
            var la = avatar.transform.Find("Armature/Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm");
            var lfa = avatar.transform.Find("Armature/Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm");
            var ra = avatar.transform.Find("Armature/Hips/Spine/Spine1/Spine2/RightShoulder/RightArm");
            var rfa = avatar.transform.Find("Armature/Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm");
            if (la != null && lfa != null && ra != null && rfa != null)
            {
                spine.transform.localEulerAngles = new Vector3(-1, 0, 0);
                var armAngles = new Vector3(78.0f, 2.0f, 0.0f);
                var fArmAngles = new Vector3(7.0f, 10.0f, 6.0f);
                la.transform.localEulerAngles = armAngles;
                lfa.transform.localEulerAngles = fArmAngles;
                ra.transform.localEulerAngles = armAngles;
                rfa.transform.localEulerAngles = fArmAngles;
            }
            else
            {
                Debug.LogWarning("Could not find Arm bones for full-body avatar.");
            }
        }
        else
        {
            var lfa = avatar.transform.Find("Armature/Hips/Spine/LeftHand");
            var rfa = avatar.transform.Find("Armature/Hips/Spine/RightHand");
            if (lfa != null && rfa != null)
            {
                var pos = new Vector3(0.0f, -10.0f, 0.0f);
                lfa.position = pos;
                rfa.position = pos;
            }
            else
            {
                Debug.LogWarning("Could not find Hand bones for half-body avatar.");
            }
        }
    }

    private string NeckTransformName()
    {
        return isFullBody ? "Armature/Hips/Spine/Spine1/Spine2/Neck/" : "Armature/Hips/Spine/Neck/";
    }

    /// <summary>
    /// For example, with the eye 1.6 above the avatar root, the stage moves to y -1.6, so after
    /// parenting the eye sits near this object's height.
    /// </summary>
    private void SetStageHeight()
    {
        if(rightEyeTransform != null)
        {
            float offset = rightEyeTransform.position.y - avatar.transform.position.y;
            avatarStagingTransform.position = new Vector3(0, -offset, 0);
        }
    }
}
