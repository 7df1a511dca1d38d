/*
 * Row model for an accordion list of facilities and their bed census figures. Only IsSelected and
 * EditImage raise PropertyChanged. Every other member is a plain auto-property, so changing one
 * after binding does not refresh the bound view. The row holds the bed type names and
 * available-bed sums as ready-to-show strings, each with a colour string for its name. It also
 * holds the raw per-state lists and the facility metadata, comment and version fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ResourceManagement.Models
{
    public class AccordionBedPollCensusDataSource : BindableObject
    {
        public int PrimaryTextId { get; set; }
        public string PrimaryText { get; set; }
        public string SecondaryText { get; set; }
        public Boolean CanEdit { get; set; }
        public Boolean IsExpandable { get; set; }
        public string FirstStateBedTypeName { get; set; }
        public string FirstAvailableBedsSum { get; set; }
        public string SecondStateBedTypeName { get; set; }
        public string SecondAvailableBedsSum { get; set; }
        public string FirstStateBedTypeNameTextColor { get; set; }
        public string SecondStateBedTypeNameTextColor { get; set; }



        bool _isSelected;

        /// <summary>
        /// Raises the change only when the value differs, so setting the same value twice sends one
        /// notification, not two.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        string _editimage;
        /// <summary>
        /// Same guarded pattern as IsSelected: the view can swap the edit icon per row and see the
        /// change at once.
        /// </summary>
        public string EditImage
        {
            get { return _editimage; }
            set
            {
                if (_editimage != value)
                {
                    _editimage = value;
                    OnPropertyChanged("EditImage");
                }
            }
        }


        public int FacilityId { get; set; }

        public string FacilityName { get; set; }

        public int FacilityTypeId { get; set; }

        public DateTime? LastUpdatedOn { get; set; }

        /// <summary>
        /// Raw per-state bed type records for the facility; the First/Second string properties
        /// above hold display text for two states.
        /// </summary>
        public List<StateBedTypeData> StateBedTypeData { get; set; }

        public int LicenseBeds { get; set; }

        public int WillingToHost { get; set; }

        public int StaffCount { get; set; }

        public int FacilityMetadataId { get; set; }

        public int FacilityMetadataVersion { get; set; }

        public string FacilityCommentId { get; set; }

        public string FacilityComment { get; set; }

        /// <summary>
        /// Version numbers travel with the metadata and comment so an edit can be sent back with
        /// the version it was based on.
        /// </summary>
        public int FacilityCommentVersion { get; set; }

        public bool IsNewRow { get; set; }

        public string RegionName { get; set; }

        /// <summary>
        /// An ObservableCollection, so a bound list updates when items are added or removed.
        /// Replacing the whole property raises no change.
        /// </summary>
        public ObservableCollection<StateBedTypesAndAvailableBedSum> StateBedTypesAndAvailableBedSum { get; set; }
    }
}
