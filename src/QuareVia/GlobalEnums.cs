/*
 * Two-valued enums stand in for bool arguments, and each first member is value 0, the default.
 */
namespace QuareVia {
public enum BoolActive {INACTIVE,ACTIVE}
public enum BoolAudio {MUTE,PLAY}
public enum BoolLog {OFF,ON}
public enum BoolReset {SKIP,RESET}
public enum BoolValidate {NO,YES}
public enum BoolVisible {HIDE,SHOW}
}
