// Stand-in for Unity's AndroidJavaClass: a Java class reached through JNI, for its static methods and fields. Any class
// name is accepted; JavaSide answers for the Java plugins the game names and gives default values for everything else.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }

        public void CallStatic(string methodName, params object[] args)
        {
            JavaSide.CallStatic(javaClass, methodName, args, typeof(void));
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)JavaSide.CallStatic(javaClass, methodName, args, typeof(ReturnType));
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return (FieldType)JavaSide.GetStatic(javaClass, fieldName, typeof(FieldType));
        }
    }
}
