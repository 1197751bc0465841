/*
 * Holds the styling, placement, animation and per-character charset data for one title text, and
 * reports most edits through INotifyPropertyChanged. An instance is built with defaults, copied
 * from another instance, or loaded from a TitleClip by having the clip fill a default object that
 * is then copied. Every copy goes through one private routine, which duplicates the charset list
 * so copies never share it, and which leaves the clip, the ids and the default charset alone. Text
 * and charset list are meant to change together through SetText, one charset value per character.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using  System.Linq;
using Media = System.Windows.Media;

namespace MultiCamCaptureEditor.Model
{
    public class TitleText : INotifyPropertyChanged
    {

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String propName)
        {
            if ( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( propName ) );
            }
        }
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Default title: localized default text in white 14-point Verdana at 50,50, left aligned,
        /// with no animation. SetDefaultCharset runs last because it sizes the charset list from
        /// the text just set, so a 5-character default text gives five zeros.
        /// </summary>
        public TitleText()
        {
            m_sTextStr = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("TitleTextDefault_Label");
            m_sFontFamily = "Verdana";
            m_nFontSize = 14;
            m_bIsBold = FontWeights.Normal;
            m_bIsItalic = FontStyles.Normal;
            m_bIsUnderline = false;
            m_uFontColor = Media.Colors.White;
            m_nTop = 50;
            m_nLeft = 50;
            m_nAlignment = TextAlignment.Left;
            m_nAnimationType = TitleAnimation.TITLEANIMATION_NONE;
            m_nAnimationSpeed = 1;

            SetDefaultCharset();
        }

        public TitleText( TitleText titleText )
        {
            _CopyFrom( titleText );
        }

        /// <summary>
        /// The id and clip fields are set before the copy, and _CopyFrom does not touch them, so
        /// they survive it. GetTitleText receives a fresh default object to fill, and anything it
        /// leaves unset keeps the default value.
        /// </summary>
        public TitleText( TitleClip TitleClip, int TitleTextId )
        {
            m_nTitleTextId = TitleTextId;
            m_nClipId = TitleClip.Id;

            m_pTitleClip = TitleClip;
            
            TitleText titleText = new TitleText();
            m_pTitleClip.GetTitleText( ref titleText, TitleTextId );
            _CopyFrom( titleText );
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Overwrites this instance from another one without raising PropertyChanged, so bound
        /// views are not told about the new values.
        /// </summary>
        public void Copy( TitleText titleText )
        {
            _CopyFrom(titleText);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Field-by-field copy that bypasses the property setters. The charset list is rebuilt as a
        /// new list, so later edits to either instance's list do not affect the other. TitleClip,
        /// the ids and DefaultCharset are not copied.
        /// </summary>
        private void _CopyFrom( TitleText titleText )
        {
            m_sTextStr = titleText.m_sTextStr;
            m_sFontFamily = titleText.m_sFontFamily;
            m_nFontSize = titleText.m_nFontSize;
            m_bIsBold = titleText.m_bIsBold;
            m_bIsItalic = titleText.m_bIsItalic;
            m_bIsUnderline = titleText.m_bIsUnderline;
            m_uFontColor = titleText.m_uFontColor;
            m_nTop = titleText.m_nTop;
            m_nLeft = titleText.m_nLeft;
            m_nAlignment = titleText.m_nAlignment;
            m_nAnimationType = titleText.m_nAnimationType;
            m_nAnimationSpeed = titleText.m_nAnimationSpeed;
            m_CharsetList = new List<uint>( titleText.CharSetList.ToArray());
            _titleTextPos = titleText.TitleTextPos;
        }

        /// <summary>
        /// Resets DefaultCharset to 0 and refills the list with that value, one entry for each
        /// character of the current text.
        /// </summary>
        private void SetDefaultCharset()
        {
            DefaultCharset = 0;
            CharSetList.Clear();
            CharSetList.InsertRange(0, Enumerable.Repeat(DefaultCharset, m_sTextStr.Length).ToList());
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Sets the text and the charset list together. The list is copied, so the caller can
        /// change its own list afterwards without affecting this title. Only a change of text
        /// raises a notification.
        /// </summary>
        public void SetText(string str, List<uint> charsetList)
        {
            TextStr = str;
            CharSetList = new List<uint>( charsetList );
        }
        #endregion

        #region Public Properties
        public string TextStr
        {
            get { return m_sTextStr; }
            set
            {
                if ( m_sTextStr != value )
                {
                    m_sTextStr = value;
                    OnPropertyChanged( "TitleText" );
                }
            }
        }

        /*
         * each character has charset
         */
        public List<uint> CharSetList
        {
            get { return m_CharsetList; }
            set
            {
                m_CharsetList = value;

            }
        }

        public uint DefaultCharset
        {
            get { return m_nDefaultCharset; }
            set
            {
                m_nDefaultCharset = value;
            }
        }

        public string FontFamily
        {
            get { return m_sFontFamily; }
            set
            {
                // Relies on the stored family's Equals, so the stored family must be non-null when
                // this setter runs.
                if ( !m_sFontFamily.Equals( value ) )
                {
                    m_sFontFamily = value;
                    OnPropertyChanged( "FontFamily" );
                }
            }
        }

        public int FontSize
        {
            get { return m_nFontSize; }
            set
            {
                if ( m_nFontSize != value )
                {
                    m_nFontSize = value;
                    OnPropertyChanged( "FontSize" );
                }
            }
        }

        public FontWeight IsBold
        {
            get { return m_bIsBold; }
            set
            {
                if ( !m_bIsBold.Equals( value ) )
                {
                    m_bIsBold = value;
                    OnPropertyChanged( "IsBold" );
                }
            }
        }

        public FontStyle IsItalic
        {
            get { return m_bIsItalic; }
            set
            {
                if ( m_bIsItalic != value )
                {
                    m_bIsItalic = value;
                    OnPropertyChanged( "IsItalic" );
                }
            }
        }

        public bool IsUnderline
        {
            get { return m_bIsUnderline; }
            set
            {
                if ( m_bIsUnderline != value )
                {
                    m_bIsUnderline = value;
                    OnPropertyChanged( "IsUnderline" );
                }
            }
        }

        public Media.Color FontColor
        {
            get { return m_uFontColor; }
            set
            {
                if ( !m_uFontColor.Equals( value ) )
                {
                    m_uFontColor = value;
                    OnPropertyChanged( "FontColor" );
                }
            }
        }

        /// <summary>
        /// Top and Left refresh the cached margin but raise no PropertyChanged event, so a binding
        /// sees a new position only when TitleMargin is read again.
        /// </summary>
        public double Top
        {
            get { return m_nTop; }
            set
            {
                if ( m_nTop != value )
                {
                    m_nTop = value;
                    _titleMargin = new Thickness( m_nLeft, m_nTop, 0, 0);
                }
            }
        }

        public double Left
        {
            get { return m_nLeft; }
            set
            {
                if ( m_nLeft != value )
                {
                    m_nLeft = value;
                    _titleMargin = new Thickness(m_nLeft, m_nTop, 0, 0);
                }
            }
        }

        /// <summary>
        /// Rebuilt from Left and Top on every read, with zero right and bottom: Left 50 and Top 50
        /// give a margin of 50,50,0,0.
        /// </summary>
        public Thickness TitleMargin
        {
            get
            {
                _titleMargin = new Thickness(m_nLeft, m_nTop, 0, 0);
                return _titleMargin;
            }
        }

        public TextAlignment Alignment
        {
            get { return m_nAlignment; }
            set
            {
                if ( m_nAlignment != value )
                {
                    m_nAlignment = value;
                    OnPropertyChanged( "Alignment" );
                }
            }
        }

        public TitleAnimation AnimationType
        {
            get { return m_nAnimationType; }
            set
            {
                if ( m_nAnimationType != value )
                {
                    m_nAnimationType = value;
                    OnPropertyChanged( "AnimationType" );
                }
            }
        }

        public int AnimationSpeed
        {
            get { return m_nAnimationSpeed; }
            set
            {
                if ( m_nAnimationSpeed != value )
                {
                    m_nAnimationSpeed = value;
                    OnPropertyChanged( "AnimationSpeed" );
                }
            }
        }

        /// <summary>
        /// Stored without a change notification. _CopyFrom never copies it, so a copied title has
        /// no clip until one is set here.
        /// </summary>
        public TitleClip TitleClip
        {
            get { return m_pTitleClip; }
            set
            {
                if ( m_pTitleClip != value )
                {
                    m_pTitleClip = value;
                }
            }
        }
        public TitleTextPos TitleTextPos
        {
            get { return _titleTextPos; }
            set { _titleTextPos = value; }
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Intended to hold one charset per character. SetDefaultCharset sizes it from the text,
        /// while SetText takes whatever list the caller supplies.
        /// </summary>
        private List<uint> m_CharsetList = new List<uint>();
        /// <summary>
        /// Cache for TitleMargin; its getter rebuilds the cache before returning it.
        /// </summary>
        private Thickness _titleMargin = new Thickness(0, 0, 0, 0);
        private TitleTextPos _titleTextPos = TitleTextPos.Center;
        private int m_nTitleTextId;
        private ulong m_nClipId;

        /* Used for WPF UI Display. */
        private string m_sTextStr;
        private string m_sFontFamily;
        private int m_nFontSize;
        private bool m_bIsUnderline;
        private Media.Color m_uFontColor;
        private double m_nTop;
        private double m_nLeft;
        private int m_nAnimationSpeed;

        private FontWeight m_bIsBold;
        private FontStyle m_bIsItalic;
        private TextAlignment m_nAlignment;
        private TitleAnimation m_nAnimationType;

        private TitleClip m_pTitleClip;

        private uint m_nDefaultCharset;
        #endregion
    }
}
