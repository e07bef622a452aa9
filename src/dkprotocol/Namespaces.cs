// Protocol namespaces that some files name in a `using` but take nothing from; they must exist.
namespace dkprotoserialize { }
namespace dkplayer { }
namespace dknet { }
namespace dkcoretypes { }
namespace Dungeons { }
namespace UI { }
