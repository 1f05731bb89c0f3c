/*
 * Static factory methods that each return a newly constructed entity object with default property
 * values, one method per entity type, with no state shared between calls.
 */
using System.Linq.Expressions;

namespace DAL
{
	public static class EntityObjectFactory
	{
		public static DokumentZuordnung CreateDokumentZuordnung()
		{
			return new DokumentZuordnung();
		}

		public static Protokoll CreateProtokoll()
		{
			return new Protokoll();
		}

		public static Dokument CreateDokument()
		{
			return new Dokument();
		}

		public static Unternehmen CreateUnternehmen()
		{
			return new Unternehmen();
		}

		public static Benutzer CreateBenutzer()
		{
			return new Benutzer();
		}

		public static Parameter CreateParameter()
		{
			return new Parameter();
		}
	}
}
