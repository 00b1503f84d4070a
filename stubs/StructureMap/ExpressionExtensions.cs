// Stand-in for the StructureMap 2.6 registration members that 4.7.1 spells differently: HttpContextScoped(),
// Use(Func<T>) taking a plain delegate or method group, and Use(T instance) where T is a delegate type.
// Each hands on to the 4.7.1 expression.
using System;
using StructureMap.Configuration.DSL.Expressions;
using StructureMap.Pipeline;
using StructureMap.Web.Pipeline;

namespace StructureMap
{
    public static class ExpressionExtensions
    {
        public static CreatePluginFamilyExpression<T> HttpContextScoped<T>(this CreatePluginFamilyExpression<T> expression)
        {
            return expression.LifecycleIs(new HttpContextLifecycle());
        }

        public static LambdaInstance<T, T> Use<T>(this CreatePluginFamilyExpression<T> expression, Func<T> builder)
        {
            return expression.Use(builder.Method.Name, builder);
        }

        public static ObjectInstance<T, T> Use<T>(this CreatePluginFamilyExpression<T> expression, T instance) where T : class
        {
            return expression.Use<T>(instance);
        }
    }
}
