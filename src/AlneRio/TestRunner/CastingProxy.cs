using System;
using System.Reflection;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;

namespace AlneRio.TestRunner
{
	/// <summary>
	/// Provides for the fact that some types are the same but don't cast to each other
	/// because they are defined in different domains.
	/// </summary>
	public class CastingProxy : RealProxy
	{
		/// <summary>
		/// Methods are looked up on _fromType and invoked on _ob.
		/// </summary>
		Type _fromType;
		object _ob;

		CastingProxy(Type toType, Type fromType, object ob) : base(toType)
		{
			_fromType = fromType;
			_ob = ob;
		}

		/// <summary>
		/// Invoke the call by re-binding the method according to the arguments.
		/// If no match is found, coerce the arguments according to the types.
		/// </summary>
		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage methodCallMsg = msg as IMethodCallMessage;

			try
			{
				// Find the method
				string methodName = methodCallMsg.MethodName;
				// Exact binding fails when the caller's types are look-alikes from another domain.
				Type[] parameterTypes = (Type[])methodCallMsg.MethodSignature;
				MethodInfo methodInfo = _fromType.GetMethod(methodName, parameterTypes);

				object[] args = methodCallMsg.Args;

				if(methodInfo == null)
				{ // we failed to bind - lets do type conversion if required
					// Binds by name only, so an overloaded name throws AmbiguousMatchException,
					// which goes back to the caller.
					methodInfo = _fromType.GetMethod(methodName);

					ParameterInfo[] methodParameters = methodInfo.GetParameters();
					for(int i=0; i<args.Length; i++)
					{
						Type varType = methodParameters[i].ParameterType;
						object ob = args[i];
						// Converts each argument to the parameter type the target declares.
						object marshalled = Marshal(varType, parameterTypes[i], ob);
						args[i] = marshalled;
					}
				}

				// invoke method
				object returnValue = methodInfo.Invoke(_ob, args);

				// The result is converted back to the return type the caller's signature expects.
				Type toType = ((MethodInfo)methodCallMsg.MethodBase).ReturnType;
				object marshalledReturn = Marshal(toType, methodInfo.ReturnType, returnValue);

				return new ReturnMessage(marshalledReturn, null, 0, methodCallMsg.LogicalCallContext, methodCallMsg);
			}
			catch(Exception e)
			{
				// Any failure, including one from the invoked method, is returned as the call's
				// exception instead of escaping Invoke.
				return new ReturnMessage(e, methodCallMsg);
			}
		}

		/// <summary>
		/// Return a new object of type newType if oldOb does not implement it.
		/// </summary>
		/// <param name="newType">The new type</param>
		/// <param name="fromType">The old (native) type</param>
		/// <param name="oldOb">The object to be mapped to the newType</param>
		public static object Marshal(Type newType, Type fromType, object oldOb)
		{
			if(oldOb == null)
				return null;

			Type fromOb = oldOb.GetType();

			if(newType.IsAssignableFrom(fromOb))
				return oldOb;

			// Interfaces and MarshalByRef types are wrapped, not copied, so calls still reach the
			// original object.
			if(newType.IsMarshalByRef || newType.IsInterface)
				return new CastingProxy(newType, fromType, oldOb).GetTransparentProxy();

			// Copying needs a public parameterless constructor on newType. Every public field and
			// property of the source must exist there by name, and the properties must be
			// settable. Values are copied without conversion.
			object newOb = Activator.CreateInstance(newType);

			foreach(FieldInfo fieldInfo in fromOb.GetFields())
			{
				FieldInfo f = newType.GetField(fieldInfo.Name);
				f.SetValue(newOb, fieldInfo.GetValue(oldOb));
			}

			foreach(PropertyInfo propertyInfo in fromOb.GetProperties())
			{
				PropertyInfo p = newType.GetProperty(propertyInfo.Name);
				p.SetValue(newOb, propertyInfo.GetValue(oldOb, null), null);
			}

			return newOb;
		}
	}
}
