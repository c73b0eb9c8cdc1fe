/*
 * Wraps an achievement record from an SFS object. UpdateObject copies the id, image, points,
 * title, description, category, share URL and direct-share flag into properties, and rebuilds the
 * benefit list from the 'ben' entries. A record counts as valid only when both id and title are
 * non-empty.
 */
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio.UI.Achievements
{
    public class AchievementWrapper : SFSObjectWrapper<AchievementWrapper>
    {
        private List<Benefit> benefits;
        
        public string Id { get; private set; }
        public string ImageUrl { get; private set; }
        public int Points { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string CategoryName { get; private set; }
        public string OpenGraphUrl { get; private set; }
        /// <summary>
        /// Each read returns a new array copied from the list, so callers cannot change the stored
        /// benefits through it.
        /// </summary>
        public Benefit[] Benefits => benefits.ToArray();
        public bool DirectShare { get; private set; }  
        
        
        
        public AchievementWrapper( object obj ) : base( obj )
        {
        }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Id = GetString( "id", string.Empty );
            ImageUrl = GetString( "image", string.Empty );
            Points = GetInt( "points", 0 );
            Title = GetString( "title", string.Empty );
            Description = GetString( "description", string.Empty );
            CategoryName = GetString( "category", string.Empty );
            OpenGraphUrl = GetString( "fb", string.Empty );
            InitializeBenefits();
            DirectShare = GetBool( "directShare", false );
        }

        private void InitializeBenefits()
        {
            // The list is recreated on every update, so repeated updates do not pile up benefits.
            // A missing 'ben' key falls back to an empty collection and leaves the list empty.
            benefits = new List<Benefit>();
            var downloadsArray = GetCollection( "ben", new ArrayList() );
            if ( downloadsArray == null )
            {
                return;
            }

            foreach ( var downloadObj in downloadsArray )
            {
                var download = new Benefit( downloadObj );
                if ( download != null )
                {
                    benefits.Add( download );
                }
            }
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty( Id ) && !string.IsNullOrEmpty( Title );
        }
    }
}
