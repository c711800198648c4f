// PLANNING SCAFFOLD ONLY: empty types so that the compiler lists the members used. Each group's
// owner replaces its lines with real classes in their own files; this file is deleted at the end.
namespace Server.Events { public class BaseEventArgs { } public class NewVersionAvailableEvent { } public class ProductionProcedureTestEvent { } public class SoftwareUpdatesEvent { } }
namespace Server.API { public class DatabaseAPI { } public class PriorityAPI { public class RobotInfoType { } public class PartInfoType { } } }
namespace Server.Properties { class _Ns {} }
namespace Server.Interfaces { public interface IRobotAPI { } }
namespace Server { public class AteAPI { public enum WireThickness { } public enum GardenType { } public enum GardenLength { } public enum MotorDirection { } public enum PneumaticPistons { } public enum HighAmperRelays { } public enum OutputRealys { } } public class ComPort { } public class CommunicationType { } public class DeviceTypeAPI { }
  public class DockingStationAPI { public enum WireSignalType { } } public class EventType { } public class ExcelAPI { } public class MailAPI { } public class MultimeterAPI { }
  public class Zones { } public static class Logger { } public static class GlobalFunctions { } }
// other helpers' projects / stand-ins (temporary until merged)
namespace Prism.Events { public interface IEventAggregator { } }
namespace BLELib { class _Ns { } }
namespace SW_Version_Programmer { class _Ns { } }
namespace EvnoVex { class _Ns { } }
namespace Windows.Devices.Enumeration { class _Ns { } }
namespace System.Management { public class ManagementEventWatcher { } public class EventArrivedEventArgs { } }
