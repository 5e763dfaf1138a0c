/*
 * States one predicate as a direct check and as an expression tree.
 */
using System.Linq.Expressions;

namespace RenlaRa.Domain.Common;




public interface ISpecification<T>
{
    bool IsSatisfiedBy(T entity);
    Expression<Func<T, bool>> ToExpression();
}
