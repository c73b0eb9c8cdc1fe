using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace TaldaRio.Model.Campaign
{
    /// <summary>
    /// Model class to store currency pack data.
    /// </summary>
    public class CurrencyPackData : SFSObjectWrapper<CurrencyPackData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.CurrencyPackData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public CurrencyPackData( object obj ) : base( obj ) { }

        /// <summary>
        /// Gets the identifier currency pack.
        /// </summary>
        /// <value>The identifier currency pack.</value>
        public int IdCurrencyPack { get { return GetInt( "idCurrencyPack", -1 ); } }
        /// <summary>
        /// Gets the identifier currency pack filter.
        /// </summary>
        /// <value>The identifier currency pack filter.</value>
        public int IdCurrencyPackFilter { get { return GetInt( "idCurrencyPackFilter", -1 ); } }
        /// <summary>
        /// Gets the payment uid.
        /// </summary>
        /// <value>The payment uid.</value>
        public string PaymentUid { get { return GetString( "paymentUid", string.Empty ); } }
        /// <summary>
        /// Gets the payment platform.
        /// </summary>
        /// <value>The payment platform.</value>
        public string PaymentPlatform { get { return GetString( "paymentPlatform", string.Empty ); } }
        /// <summary>
        /// Gets the currency.
        /// </summary>
        /// <value>The currency.</value>
        public int Currency { get { return GetInt( "currency", -1 ); } }
        /// <summary>
        /// Gets the type of the currency.
        /// </summary>
        /// <value>The type of the currency.</value>
        public int CurrencyType { get { return GetInt( "currencyType", -1 ); } }
        /// <summary>
        /// Gets the name of the currency type.
        /// </summary>
        /// <value>The name of the currency type.</value>
        public string CurrencyTypeName { get { return GetString( "currencyTypeName", string.Empty ); } }
        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get { return GetString( "title", string.Empty ); } }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get { return GetString( "description", string.Empty ); } }
        /// <summary>
        /// Gets the format price.
        /// </summary>
        /// <value>The format price.</value>
        public string FormatPrice { get { return GetString( "formatPrice", string.Empty ); } }
        /// <summary>
        /// Gets the format old price.
        /// </summary>
        /// <value>The format old price.</value>
        public string FormatOldPrice { get { return GetString( "formatOldPrice", string.Empty ); } }
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public int Value { get { return GetInt( "value", -1 ); } }
        /// <summary>
        /// Gets the discount.
        /// </summary>
        /// <value>The discount.</value>
        public int Discount { get { return GetInt( "discount", -1 ); } }
        /// <summary>
        /// Gets the hash.
        /// </summary>
        /// <value>The hash.</value>
        public string Hash { get { return GetString( "hash", string.Empty ); } }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.CurrencyPackData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.CurrencyPackData"/>.</returns>
        public override string ToString( )
        {
            // Numeric fields print -1 when their key is absent.
            return string.Format( "[idCurrencyPack: {0}, idCurrencyPackFilter: {1}, paymentUid: {2}, paymentPlatform: {3}, currency: {4}, currencyType: {5}, currencyTypeName: {6}, title: {7}, description: {8}, formatPrice: {9}, formatOldPrice: {10}, value: {11}, discount: {12}, hash: {13}]", IdCurrencyPack, IdCurrencyPackFilter, PaymentUid, PaymentPlatform, Currency, CurrencyType, CurrencyTypeName, Title, Description, FormatPrice, FormatOldPrice, Value, Discount, Hash );
        }
    }

    /// <summary>
    /// Model class to store currency pack summary.
    /// </summary>
    public class CurrencyPackSummary : SFSObjectWrapper<CurrencyPackSummary>
    {
        /// <summary>
        /// These three lists are null until UpdateObject runs, and ToString iterates them without a
        /// check.
        /// </summary>
        public List<CurrencyPackData> CurrencyPacks;
        public List<PaymentCountryMethodPlatformData> PaymentCountryMethodPlatforms;
        public List<CountryData> Countries;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.CurrencyPackSummary"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public CurrencyPackSummary( object obj ) : base( obj ) { }

        /// <summary>
        /// Gets the payment method UID.
        /// </summary>
        /// <value>The payment method UID.</value>
        public string PaymentMethodUid { get { return GetString( "paymentMethodUID", string.Empty ); } }
        /// <summary>
        /// Gets the payment platform UID.
        /// </summary>
        /// <value>The payment platform UID.</value>
        public string PaymentPlatformUid { get { return GetString( "paymentPlatformUID", string.Empty ); } }

        /// <summary>
        /// Parses the info
        /// </summary>
        public override void UpdateObject( )
        {
            base.UpdateObject( );

            // The empty ArrayList fallback means a missing key gives an empty list rather than
            // null.
            CurrencyPacks = CurrencyPackData.CreateFromArray( GetCollection( "currencyPacks", new ArrayList( ) ) );
            // Each entry parses its own country, method and platform objects.
            PaymentCountryMethodPlatforms = PaymentCountryMethodPlatformData.CreateFromArray( GetCollection( "paymentCountryMethodPlatforms", new ArrayList( ) ) );
            // Countries holds its own CountryData objects; nothing in this parse links them to the
            // country objects inside the method-platform entries.
            Countries = CountryData.CreateFromArray( GetCollection( "countries", new ArrayList( ) ) );
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.CurrencyPackSummary"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.CurrencyPackSummary"/>.</returns>
        public override string ToString( )
        {
            StringBuilder currencyPacksStringB = new StringBuilder( );
            foreach ( CurrencyPackData data in this.CurrencyPacks )
            {
                currencyPacksStringB.Append( string.Format( "[{0}],", data ) );
            }
            StringBuilder paymentCMPPStringB = new StringBuilder( );
            foreach ( PaymentCountryMethodPlatformData data in this.PaymentCountryMethodPlatforms )
            {
                paymentCMPPStringB.Append( string.Format( "[{0}],", data ) );
            }
            StringBuilder countriesStringB = new StringBuilder( );
            foreach ( CountryData data in this.Countries )
            {
                countriesStringB.Append( string.Format( "[{0}],", data ) );
            }
            // The lists print with trailing commas.
            return string.Format( "[paymentMethodUID: {0}, paymentPlatformUID: {1}, currencyPacks: {2}, paymentCountryMethodPlatforms: {3}, Countries: {4}]", PaymentMethodUid, PaymentPlatformUid, currencyPacksStringB, paymentCMPPStringB, countriesStringB );
        }
    }
}
