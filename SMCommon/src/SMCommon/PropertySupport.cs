/*
 * Returns the name of an instance property picked out by a lambda such as () => Name. Each way the
 * lambda can miss that shape raises its own exception before the name is read.
 */
namespace SMCommon
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;

    public static class PropertySupport
    {
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException(A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x93B));
            }

            // A body that is not a member access, such as a method call or a constant, fails here.
            MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException(A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x960), A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x93B));
            }

            // A field access passes the check above but is not a PropertyInfo, so it is rejected
            // here.
            PropertyInfo propertyInfo = memberExpression.Member as PropertyInfo;
            if (propertyInfo == null)
            {
                throw new ArgumentException(A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x9C3), A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x93B));
            }

            MethodInfo getMethod = propertyInfo.GetMethod;
            // Static properties are refused, so only instance properties get through.
            if (getMethod.IsStatic)
            {
                throw new ArgumentException(A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0xA34), A.ce71e2c32c2ef2c909d68c64a7a9b9335.c545c576ba572c805d952551d9aaa738a(0x93B));
            }

            return memberExpression.Member.Name;
        }
    }
}
