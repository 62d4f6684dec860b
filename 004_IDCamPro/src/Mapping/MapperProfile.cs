/*
 * Registers AutoMapper maps between measurement, recording, marker and frame entities and their
 * view models, most of them in both directions through ReverseMap. Measurement details are mapped
 * polymorphically, and the extra same-type maps let one view model's values be copied onto another
 * instance of its type.
 */
using AutoMapper;
using IDCamPro.Entities;
using IDCamPro.Competition;

namespace IDCamPro.Mapping
{
    public class MapperProfile : Profile
    {
        #region Constructors

        public MapperProfile()
        {
            CreateMap<MeasurementEntity, MeasurementViewModel>().ReverseMap();

            // Include makes a map of the base details type use the map of the runtime subtype, so
            // cliff diving and basic details keep their own fields instead of being reduced to the
            // base members.
            CreateMap<MeasurementDetailsEntity, MeasurementDetailsViewModel>()
                .Include<CliffDivingMeasurementDetailsEntity, CliffDivingMeasurementDetailsViewModel>()
                .Include<BasicMeasurementDetailsEntity, BasicMeasurementDetailsViewModel>()
                .ReverseMap();

            CreateMap<CliffDivingMeasurementDetailsEntity, CliffDivingMeasurementDetailsViewModel>().ReverseMap();
            CreateMap<BasicMeasurementDetailsEntity, BasicMeasurementDetailsViewModel>().ReverseMap();

            // Same-type maps for copying view models; the details maps repeat the Include pattern
            // so derived details are copied together with their subtype fields.
            CreateMap<MeasurementViewModel, MeasurementViewModel>();

            CreateMap<MeasurementDetailsViewModel, MeasurementDetailsViewModel>()
                .Include<CliffDivingMeasurementDetailsViewModel, CliffDivingMeasurementDetailsViewModel>()
                .Include<BasicMeasurementDetailsViewModel, BasicMeasurementDetailsViewModel>();

            CreateMap<CliffDivingMeasurementDetailsViewModel, CliffDivingMeasurementDetailsViewModel>();
            CreateMap<BasicMeasurementDetailsViewModel, BasicMeasurementDetailsViewModel>();

            CreateMap<RecordingEntity, RecordingViewModel>().ReverseMap();

            CreateMap<RecordMarkerEntity, RecordMarkerViewModel>().ReverseMap();
            CreateMap<BibMarkerEntity, BibMarkerViewModel>().ReverseMap();

            CreateMap<FrameEntity, FrameViewModel>().ReverseMap();
        }

        #endregion
    }
}
