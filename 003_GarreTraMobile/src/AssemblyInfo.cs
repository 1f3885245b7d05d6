using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("GarreTra.Mobile.reworked.iOS")]
[assembly: InternalsVisibleTo("GarreTra.Mobile.reworked.Droid")]
