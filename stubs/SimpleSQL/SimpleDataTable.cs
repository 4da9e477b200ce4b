// Stand-in for the SimpleSQL asset: the untyped result of QueryGeneric, and Table<T>() queries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SimpleSQL
{
    public class SimpleDataColumn
    {
        public string name;
    }

    public class SimpleDataRow
    {
        public List<object> fields = new List<object>();

        public object this[int index]
        {
            get { return fields[index]; }
            set { fields[index] = value; }
        }
    }

    public class SimpleDataTable
    {
        public List<SimpleDataColumn> columns = new List<SimpleDataColumn>();
        public List<SimpleDataRow> rows = new List<SimpleDataRow>();
    }

    public class TableQuery<T> where T : new()
    {
        private readonly SimpleSQLManager m_manager;
        private readonly List<Func<T, bool>> m_predicates = new List<Func<T, bool>>();

        public TableQuery(SimpleSQLManager manager)
        {
            m_manager = manager;
        }

        public TableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            m_predicates.Add(predExpr.Compile());
            return this;
        }

        public int Count()
        {
            // Real SimpleSQL turns Where into SQL; this stub reads every row and filters them in
            // memory with the compiled predicates.
            return m_manager.Query<T>("SELECT * FROM \"" + typeof(T).Name + "\"").Count(row => m_predicates.All(p => p(row)));
        }
    }
}
