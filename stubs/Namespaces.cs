// Stand-in: namespaces of outside packages that the scripts only import (using directives); no types are needed.
namespace Photon.Pun { }
namespace Photon.Realtime { }
namespace ExitGames.Client.Photon { }
namespace UniRx { }
namespace AOT { }
namespace StarterAssets { }
namespace byteseverywhere.VoIP { }
namespace strange.extensions.mediation.impl { }
namespace TriLibCore { }
namespace Caress { }
namespace Unity.Collections { }
namespace Unity.VisualScripting { }
namespace UnityEngine.Serialization { }
namespace UnityEngine.EventSystems { }
