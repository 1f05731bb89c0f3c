using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Reflection.Emit;

namespace AIT2CouponingData
{
    /// <summary>
    /// Emits IL delegates once per property, so Get and Set avoid reflection on each call.
    /// </summary>
    public class DynamicAccessor
    {
        private delegate object Getter(object target);
        private delegate void Setter(object target, object value);

        private Getter _getter;
        private Setter _setter;

        public DynamicAccessor(PropertyInfo propertyInfo)
        {
            _getter = EmitGetter(propertyInfo);
            // GetSetMethod() returns only a public setter. A property with a private setter
            // therefore stays read-only here, and Set throws.
            if (propertyInfo.CanWrite && propertyInfo.GetSetMethod() != null)
            {
                _setter = EmitSetter(propertyInfo);
            }
        }

        private Getter EmitGetter(PropertyInfo propertyInfo)
        {
            // DeclaringType is the owner of the dynamic method, which gives it that type's member
            // access.
            DynamicMethod getter = new DynamicMethod("Get", typeof(object), new Type[] { typeof(object) }, propertyInfo.DeclaringType);

            ILGenerator il = getter.GetILGenerator();

            // The property needs a public getter, because GetGetMethod() returns null otherwise.
            MethodInfo getMethod = propertyInfo.GetGetMethod();

            il.DeclareLocal(typeof(object));
            il.Emit(OpCodes.Ldarg_0);
            // The target must be of DeclaringType or derived from it, or the delegate throws
            // InvalidCastException. A null target fails in the call.
            il.Emit(OpCodes.Castclass, propertyInfo.DeclaringType);
            il.EmitCall(OpCodes.Callvirt, getMethod, null);

            // Value types are boxed so the delegate can return object.
            if (propertyInfo.PropertyType.IsValueType)
                il.Emit(OpCodes.Box, propertyInfo.PropertyType);
            else
                il.Emit(OpCodes.Castclass, propertyInfo.PropertyType);


            il.Emit(OpCodes.Ret);

            return (Getter)getter.CreateDelegate(typeof(Getter));
        }

        private Setter EmitSetter(PropertyInfo propertyInfo)
        {
            DynamicMethod setter = new DynamicMethod("Set", null, new Type[] { typeof(object), typeof(object) }, propertyInfo.DeclaringType);

            ILGenerator il = setter.GetILGenerator();

            MethodInfo setMethod = propertyInfo.GetSetMethod();

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Castclass, propertyInfo.DeclaringType);
            il.Emit(OpCodes.Ldarg_1);

            // The value must be boxed as exactly PropertyType. A boxed int for a long property
            // throws InvalidCastException, and null for a value type throws.
            if (propertyInfo.PropertyType.IsValueType)
                il.Emit(OpCodes.Unbox_Any, propertyInfo.PropertyType);
            else
                il.Emit(OpCodes.Castclass, propertyInfo.PropertyType);

            il.EmitCall(OpCodes.Callvirt, setMethod, null);
            il.Emit(OpCodes.Ret);

            return (Setter)setter.CreateDelegate(typeof(Setter));
        }

        public void Set(object target, object value)
        {
            if (_setter == null)
                throw new NotSupportedException("Property is read-only");

            _setter(target, value);
        }

        public object Get(object target)
        {
            return _getter(target);
        }
    }
}
