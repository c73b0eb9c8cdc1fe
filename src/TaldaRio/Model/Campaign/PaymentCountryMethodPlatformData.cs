using System;
using System.Collections;

namespace TaldaRio.Model.Campaign
{
    /// <summary>
    /// Model class to store payment country method platform data.
    /// </summary>
    public class PaymentCountryMethodPlatformData : SFSObjectWrapper< PaymentCountryMethodPlatformData >
    {
        /// <summary>
        /// These three fields are null until UpdateObject runs and may stay null if CreateOrNull
        /// rejects their object.
        /// </summary>
        public CountryData Country;
        public PaymentMethodData PaymentMethod;
        public PaymentPlatformData PaymentPlatform;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.PaymentCountryMethodPlatformData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public PaymentCountryMethodPlatformData( object obj ) : base( obj ) { }

        /// <summary>
        /// Parses the info
        /// </summary>
        public override void UpdateObject( )
        {
            base.UpdateObject( );

            // Each missing sub-object falls back to an empty Hashtable before it is passed to
            // CreateOrNull.
            Country = CountryData.CreateOrNull( GetObject( "country", new Hashtable( ) ) );
            PaymentMethod = PaymentMethodData.CreateOrNull( GetObject( "paymentMethod", new Hashtable( ) ) );
            PaymentPlatform = PaymentPlatformData.CreateOrNull( GetObject( "paymentPlatform", new Hashtable( ) ) );
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.PaymentCountryMethodPlatformData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.PaymentCountryMethodPlatformData"/>.</returns>
        public override string ToString()
        {
            return string.Format("[country: {0}, paymentMethod: {1}, paymentPlatform: {2}]", Country, PaymentMethod, PaymentPlatform);
        }
    }

    /// <summary>
    /// Model class to store country data.
    /// </summary>
    public class CountryData : SFSObjectWrapper< CountryData >
    {
        /// <summary>
        /// Null until UpdateObject runs.
        /// </summary>
        public CurrencyData Currency;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.CountryData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public CountryData( object obj ) : base( obj ) { }
        /// <summary>
        /// Gets the iso.
        /// </summary>
        /// <value>The iso.</value>
        public string Iso { get { return GetString( "iso", string.Empty ); } }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return GetString( "name", string.Empty ); } }

        /// <summary>
        /// Parses the info
        /// </summary>
        public override void UpdateObject( )
        {
            base.UpdateObject( );

            // The nested currency object is parsed once, here, not on each read.
            Currency = CurrencyData.CreateOrNull( GetObject( "currency", new Hashtable( ) ) );
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.CountryData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.CountryData"/>.</returns>
        public override string ToString()
        {
            return string.Format("[iso: {0}, name: {1}, currencyData: {2}]", Iso, Name, Currency);
        }

        /// <summary>
        /// Model class to store currency data.
        /// </summary>
        public class CurrencyData : SFSObjectWrapper< CurrencyData >
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.CountryData.CurrencyData"/> class.
            /// </summary>
            /// <param name="obj">Object.</param>
            public CurrencyData( object obj ) : base( obj ) { }

            /// <summary>
            /// Gets the iso.
            /// </summary>
            /// <value>The iso.</value>
            public string Iso { get { return GetString( "iso", string.Empty ); } }
            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>The name.</value>
            public string Name { get { return GetString( "name", string.Empty ); } }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.CountryData.CurrencyData"/>.
            /// </summary>
            /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.CountryData.CurrencyData"/>.</returns>
            public override string ToString()
            {
                return string.Format("[iso: {0}, name: {1}]", Iso, Name);
            }
        }
    }

    /// <summary>
    /// Model class to store payment data.
    /// </summary>
    public class PaymentData : SFSObjectWrapper< PaymentData >
    {
        /// <summary>
        /// Pack and Cmp come from the "pack" and "cmp" keys of the same payment payload.
        /// </summary>
        public CurrencyPackData Pack;
        public PaymentCountryMethodPlatformData Cmp;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.PaymentData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public PaymentData( object obj ) : base( obj ) { }

        /// <summary>
        /// Parses the info
        /// </summary>
        public override void UpdateObject( )
        {
            base.UpdateObject( );

            Pack = CurrencyPackData.CreateOrNull( GetObject( "pack", new Hashtable( ) ) );
            // The "cmp" object has the same layout as an entry in
            // CurrencyPackSummary.PaymentCountryMethodPlatforms.
            Cmp = PaymentCountryMethodPlatformData.CreateOrNull( GetObject( "cmp", new Hashtable( ) ) );
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.PaymentData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.PaymentData"/>.</returns>
        public override string ToString()
        {
            return string.Format("[pack: {0}, cmp: {1}]", Pack, Cmp);
        }
    }

    /// <summary>
    /// Model class to store payment method data.
    /// </summary>
    public class PaymentMethodData : SFSObjectWrapper< PaymentMethodData >
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.PaymentMethodData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public PaymentMethodData( object obj ) : base( obj ) { }
        /// <summary>
        /// Gets the uid.
        /// </summary>
        /// <value>The uid.</value>
        public string Uid { get { return GetString( "uid", string.Empty ); } }
        /// <summary>
        /// Gets the graphic.
        /// </summary>
        /// <value>The graphic.</value>
        public string Graphic { get { return GetString( "graphic", string.Empty ); } }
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
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.PaymentMethodData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.PaymentMethodData"/>.</returns>
        public override string ToString()
        {
            return string.Format("[uid: {0}, graphic: {1}, title: {2}, description: {3}]", Uid, Graphic, Title, Description);
        }
    }

    /// <summary>
    /// Model class to store payment platform data.
    /// </summary>
    public class PaymentPlatformData : SFSObjectWrapper< PaymentPlatformData >
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaldaRio.Model.Campaign.PaymentPlatformData"/> class.
        /// </summary>
        /// <param name="obj">Object.</param>
        public PaymentPlatformData( object obj ) : base( obj ) { }
        /// <summary>
        /// Gets the uid.
        /// </summary>
        /// <value>The uid.</value>
        public string Uid { get { return GetString( "uid", string.Empty ); } }
        /// <summary>
        /// Gets the graphic.
        /// </summary>
        /// <value>The graphic.</value>
        public string Graphic { get { return GetString( "graphic", string.Empty ); } }
        /// <summary>
        /// Gets the default currency.
        /// </summary>
        /// <value>The default currency.</value>
        public string DefaultCurrency { get { return GetString( "defaultCurrency", string.Empty ); } }
        
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.PaymentPlatformData"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="TaldaRio.Model.Campaign.PaymentPlatformData"/>.</returns>
        public override string ToString()
        {
            return string.Format("[uid: {0}, graphic: {1}, defaultCurrency: {2}]", Uid, Graphic, DefaultCurrency);
        }
    }
}
