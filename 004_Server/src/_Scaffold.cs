// PLANNING SCAFFOLD ONLY: empty types so that the compiler lists the members used. Each group's
// owner replaces its lines with real classes in their own files; this file is deleted at the end.
// other helpers' projects / stand-ins (temporary until merged)
namespace EvnoVex { class _Ns { } }
