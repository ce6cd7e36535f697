// Stand-in for the app's voice message names (com.ootii message types sent as ToString()).
public enum VRVoiceModelEventType { Close, Mic, OPENRECORD, TXCreateEngine, TXExitRoom, TXSelfMicEvent, TXVoiceIncre, VOICEMUTE, VOICEMUTEMULTOFFTEMP, VRVoiceExitEvent, VRVoiceMicOnState, VRVoiceModeIniGME, VRVoiceSelfVoiceOnState, VRVoiceSetSelfVoiceVolOffset, VRVoiceSetVolOffset, WorkRoomElectReq }
