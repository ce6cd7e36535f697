// Stand-in for the app's enum VROrderName: every member the hot-fix code names.
public enum VROrderName { ClearObject, ClearScene, SetACIsMute, SetAudioCapcityMute, SetOtherLockFalse, SetOtherLockTrue, TakePhotoUnableStateChange_False, TakePhotoUnableStateChange_True, logout, muteoff, muteon, offFreeMove, offLaserPen, onLaserPen, onfreeMove, setStatureDown, setStatureUp }
