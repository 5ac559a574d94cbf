/*
 * Display wrapper for a DeviceInfo in device lists, holding a frame image chosen by device type, a
 * portrait image and two list flags. info must be non-null, because its Type is read at once. Each
 * application resource named in the constructor must exist, or FindResource throws.
 */
using log4net;
using System;

namespace FenmeVex.ViewModel
{
    class DeviceDetail
    {
        private DeviceInfo info;
        private System.Windows.Media.Imaging.BitmapImage image;
        private System.Windows.Media.Imaging.BitmapImage frameImage;
        //list用来展示title
        private bool listTitle;
        //无呼叫功能
        private bool noCallFunction;

        /// <summary>
        /// Frame by type: Galvelio gets imageGalvelioBG, and only Galvelio gets a preset Image of
        /// imageDefaulContact. Cloud meeting rooms, H323 and groups get their own images, BRUCE and
        /// TVBOX share imageBruceBG, and any other type uses imageDefaulContact. For every type but
        /// Galvelio, Image stays null until it is set.
        /// </summary>
        public DeviceDetail(DeviceInfo info)
        {
            Info = info;
            if (info.Type == EDeviceType.EDTGalvelio)
            {
                FrameImage = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageGalvelioBG");
                Image = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulContact");
            }else if (info.Type == EDeviceType.EDTCloudMeetingRoom)
            {
                FrameImage = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulConference");
            }
            else if (info.Type == EDeviceType.EDTH323)
            {
                FrameImage = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageH323BG");
            }
            else if (info.Type == EDeviceType.EDTBRUCE)
            {
                FrameImage = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageBruceBG"); 
            }else if(info.Type == EDeviceType.EDTTVBOX)
            {
                FrameImage = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageBruceBG");
            }else if (info.Type == EDeviceType.EDTGroup)
            {
                FrameImage = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageGroupBG");
            }
            else
            {
                FrameImage = (System.Windows.Media.Imaging.BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulContact");
            }

            listTitle = false;
            noCallFunction = false;
        }
        public DeviceInfo Info { get => info; set => info = value; }
        public System.Windows.Media.Imaging.BitmapImage Image { get => image; set => image = value; }
        public System.Windows.Media.Imaging.BitmapImage FrameImage { get => frameImage; set => frameImage = value; }
        public bool ListTitle { get => listTitle; set => listTitle = value; }
        public bool NoCallFunction { get => noCallFunction; set => noCallFunction = value; }
    }
}
