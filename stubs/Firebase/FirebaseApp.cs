// Stand-in for Firebase's FirebaseApp: the dependency check. There are no Google Play services on this machine, so it
// answers UnavailableOther unless a test sets StandInDependencyStatus.
using System.Threading.Tasks;

namespace Firebase
{
    public class FirebaseApp
    {
        // Not a Firebase member: what the dependency check answers; tests may set it.
        public static DependencyStatus StandInDependencyStatus { get; set; } = DependencyStatus.UnavailableOther;

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(StandInDependencyStatus);
        }
    }
}
