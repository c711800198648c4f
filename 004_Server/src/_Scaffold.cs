// PLANNING SCAFFOLD ONLY: empty types so that the compiler lists the members used. Each group's
// owner replaces its lines with real classes in their own files; this file is deleted at the end.
namespace Server.Events { public class BaseEventArgs { } public class NewVersionAvailableEvent { } public class ProductionProcedureTestEvent { } public class SoftwareUpdatesEvent { } }
namespace Server.API { public class DatabaseAPI { } public class PriorityAPI { public class RobotInfoType { } public class PartInfoType { } } }
namespace Server {   public class ExcelAPI { } public class MailAPI { } }
// other helpers' projects / stand-ins (temporary until merged)
namespace Prism.Events { public interface IEventAggregator { } }
namespace BLELib { public class BleAPI { public class DeviceInfo { } } }
namespace SW_Version_Programmer { class _Ns { } }
namespace EvnoVex { class _Ns { } }
namespace Windows.Devices.Enumeration { class _Ns { } }
