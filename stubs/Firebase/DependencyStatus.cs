// Stand-in for Firebase's DependencyStatus: the answer of FirebaseApp.CheckAndFixDependenciesAsync.
namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther,
    }
}
