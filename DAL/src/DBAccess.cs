/*
 * Declares two contracts. IAIT2COUPEntities describes an entity context: tracked ObjectSets for
 * editing, IQueryable properties for reads, a Beleg factory, and Refresh and SaveChanges, along
 * with the underlying DbConnection and a UniqueId. IAnyConnection is a disposable connection to an
 * outside system that has Init and DeInit besides Dispose. It reads master data through
 * GetStammdaten and position data through GetPositionData(AnyParamData), syncs a coupon list
 * through SyncWawi, and takes a log delegate through SetSchreibeLog.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Sql;
using System.Data.SqlClient;
using DAL;
using DAL.WaWi;

namespace DAL
{
    public interface IAIT2COUPEntities
    {
        String UniqueId { get; set; }
        System.Data.Common.DbConnection Connection { get; }
        void Refresh(System.Data.Objects.RefreshMode refreshMode, object entity);
        int SaveChanges();

        Beleg NewBeleg();

        ObjectSet<Unternehmen> Unternehmen { get; }
        ObjectSet<Benutzer> Benutzer { get; }
        ObjectSet<BelegConf> BelegConf { get; }

        ObjectSet<Beleg> Beleg { get; }
        ObjectSet<Position> Position { get; }
        ObjectSet<EinzelPosition> EinzelPosition { get; }
        ObjectSet<Coupon> Coupon { get; }
        System.Linq.IQueryable<Position> PositionReadOnly { get; }
        System.Linq.IQueryable<EinzelPosition> EinzelPositionReadOnly { get; }
        /// <summary>
        /// Unlike the other read-only members this one is a List rather than an IQueryable, so
        /// callers can add items to it.
        /// </summary>
        System.Collections.Generic.List<EinzelPosition> EinzelPositionReadOnlyAdd { get; }
        System.Linq.IQueryable<Unternehmen> UnternehmenReadOnly { get; }
        System.Linq.IQueryable<Aktion> AktionenReadOnly { get; }
        
        System.Linq.IQueryable<Benutzer> BenutzerReadOnly { get; }
        System.Linq.IQueryable<Coupon> CouponReadOnly { get; }

        System.Collections.Generic.List<Position> NewPositions { get; set; }

    }


    public interface IAnyConnection : IDisposable
    {
        void Init();
        AnyStammData GetStammdaten();
        bool GetPositionData(AnyParamData data);
        void DeInit();
        void SetSchreibeLog(AnyConnectionHelper.dlgSchreibeLog dlg);

        bool SyncWawi(System.Collections.Generic.List<DAL.Coupon> lst2Sync, int iAbgelaufen, int iAbgelaufenG, int iDeaktiviert, int iZuDeaktivieren, bool bParameterCouponingAktiv, bool bParameterProduktausloesungAktiv);

        string GetShortName();

        string GetShortNameDoublePoint();        
    }
}
