/*
 * Picks an entry method for a member and builds an argument list for it: a method is used
 * directly, a type yields its static Main of any visibility, and each argument is filled by
 * parameter type.
 */
using System;
using System.Reflection;

namespace AlneRio.TestRunner
{
	public class AdHocDefaults
	{
		public static MethodInfo GetDefaultMethod(MemberInfo member)
		{
			if(member is MethodInfo)
			{
				return (MethodInfo) member;
			}
			else if(member is Type)
			{
				try
				{
					Type type = (Type) member;
					return type.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
				}
				catch(AmbiguousMatchException)
				{
					// Overloaded Main methods make the lookup ambiguous, which is reported as one
					// application error.
					throw new ApplicationException("Found more than 1 Main method.");
				}
			}

			return null;
		}

		public static object[] GetDefaultParameters(ParameterInfo[] parameterInfos)
		{
			return getDefaultParameters(parameterInfos);
		}


		static object[] getDefaultParameters(ParameterInfo[] parameterInfos)
		{
			object[] parameters = new object[parameterInfos.Length];
			for(int i=0; i<parameterInfos.Length; ++i)
			{
				ParameterInfo parameterInfo = parameterInfos[i];
				parameters[i] = getDefaultParameter(parameterInfo);
			}
			return parameters;
		}


		static object getDefaultParameter(ParameterInfo parameterInfo)
		{
			Type paramType = parameterInfo.ParameterType;
			if(paramType.IsArray)
			{
				// Arrays get every dimension length zero, so string[] yields an empty string[] and
				// int[,] a 0-by-0 array; any other parameter gets null.
				object[] dimensions = new object[paramType.GetArrayRank()];
				for(int i=0; i<dimensions.Length; ++i)
					dimensions[i] = 0;

				return Activator.CreateInstance(paramType, dimensions);
			}
			else
				return null;
		}
	}
}
