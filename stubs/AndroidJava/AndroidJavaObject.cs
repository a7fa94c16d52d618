// Stand-in for Unity's AndroidJavaObject: a Java object reached through JNI. There is no Java VM here; each call goes to
// JavaSide, which answers for the Java plugins the game names and gives default values for everything else.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        // The Java class the object stands for, or a description of where an object of unknown class came from.
        internal readonly string javaClass;

        internal AndroidJavaObject(string javaClass)
        {
            this.javaClass = javaClass;
        }

        public void Call(string methodName, params object[] args)
        {
            JavaSide.Call(this, methodName, args, typeof(void));
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)JavaSide.Call(this, methodName, args, typeof(ReturnType));
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            return (FieldType)JavaSide.Get(this, fieldName, typeof(FieldType));
        }
    }
}
