// Plain stand-in for the host application's Entity: a row of the application's SQLite datastore.
using SQLite;

namespace ZenbeLio.MatterControl.DataStorage
{
	public class Entity
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		/// <summary>Inserts the row the first time, updates it afterwards.</summary>
		public virtual void Commit()
		{
			if (Id == 0)
			{
				Datastore.Instance.dbSQLite.Insert(this);
			}
			else
			{
				Datastore.Instance.dbSQLite.Update(this);
			}
		}
	}
}
