/* Stands in for VCamInterfaceEx.dll, the virtual camera driver's interface to create and remove
 * cameras; the cameras are kept by the VCamInterface stand-in (vcaminterface.c). */
int vcam_create_camera(int index);
int vcam_remove_camera(int index);

int CreateVirtualCamera(int index) { return vcam_create_camera(index); }
int RemoveVirtualCamera(int index) { return vcam_remove_camera(index); }
