/*
 * Holds channel data in two shapes. ChannelItem is an in-memory record built from a name, link,
 * EPG text, thumbnail flag and context, with the name cleaned of separators when it is
 * constructed. channelTable and channelTableChannel are mapped for XmlSerializer and read or write
 * a channel table XML document: a root element holds repeated channel elements, and each channel
 * element carries its tuning values as child elements and its number as an attribute. Members
 * marked XmlIgnore (EPGName, url and the two Specified flags) never appear in the XML and exist
 * only in memory. No code here converts between the two shapes.
 */
using System;
using System.Linq;

namespace SAT_IP_Transcoder.channels
{
    /// <summary>
    /// Only link, epgText and url can change after construction; id, name, thumbnail and context
    /// are fixed by the constructor.
    /// </summary>
    public class ChannelItem
    {

        int id;
        string name; //channelname from sat>ip server, separators replaced by spaces
        string link; //url (without epg) from sat>ip server
        string epgText; //text of electronic epg from satip server
        bool thumbnail; //should i add a thumbnail picture to output ?
        string url; //url to epg api from sat>ip server
        /// <summary>
        /// Stored as given and returned by getContext; nothing in this class reads it.
        /// </summary>
        string context;

        /// <summary>
        /// Every field is assigned first, and then name is overwritten with its cleaned form, so
        /// the raw name passed in is never what getName returns.
        /// </summary>
        public ChannelItem(int ID, string name, string link, string epgText, bool thumbnail, string context)
        {
            this.id = ID;
            this.name = name;
            this.link = link;
            this.epgText = epgText;
            this.thumbnail = thumbnail;
            this.context = context;
            if (name != null)
            {
                // Each underscore, dot, slash and backslash becomes one space, with no trimming
                // and no collapsing of runs; for example "News_24.HD" becomes "News 24 HD", and
                // "A__B" becomes "A  B" with two spaces.
                this.name = name.Replace('_', ' ').Replace(".", " ").Replace('/', ' ').Replace("\\", " ");
            }
            else
            {
                // A null name is stored as an empty string, so getName never returns null.
                this.name = "";
            }

        }

        public string getContext()
        {
            return context;
        }

        public int getId()
        {
            return id;
        }

        public string getName()
        {
            return name;
        }

        /// <summary>
        /// The constructor has no url parameter, so this returns null until setUrl has been called.
        /// </summary>
        public string getUrl()
        {
            return url;
        }

        public void setUrl(string url)
        {
            this.url = url;
        }

        public string getLink()
        {
            return link;
        }

        public void setLink(string link)
        {
            this.link = link;
        }

        public string getEpgText()
        {
            return epgText;
        }

        public void setEpgText(string text)
        {
            this.epgText = text;
        }

        /// <summary>
        /// Internal, so only code in this assembly can ask whether a thumbnail is wanted.
        /// </summary>
        internal bool isThumbnailWanted()
        {
            return thumbnail;
        }
    }


    /// <summary>
    /// Root of the channel table XML: an element with no namespace whose repeated channel children
    /// fill the channel array, and whose msys attribute fills msys.
    /// </summary>
    [System.Serializable]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class channelTable
    {
        private channelTableChannel[] channelField;
        private string msysField;
        /// <summary>
        /// Giving XmlElement a name makes each array entry a flat sibling element called channel
        /// under the root, with no wrapping element around the array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("channel")]
        public channelTableChannel[] channel
        {
            get
            {
                return this.channelField;
            }
            set
            {
                this.channelField = value;
            }
        }
        [System.Xml.Serialization.XmlAttribute()]
        public string msys
        {
            get
            {
                return this.msysField;
            }
            set
            {
                this.msysField = value;
            }
        }
    }

    /// <summary>
    /// One channel element. Properties without an attribute map to child elements of the same name,
    /// number is the only XML attribute, and XmlIgnore members live only in memory.
    /// </summary>
    [System.Serializable]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class channelTableChannel
    {
        private string specinvField;

        private string x_pmtField;

        private string x_ciField;

        private string bwField;

        private string contextField;

        private string _epgName;

        private string _url;

        private string tuneTypeField;
        private string modulationField;
        private bool visibleField;
        private string typeField;
        private string nameField;
        private ushort freqField;
        private string polField;
        private ushort srField;
        private byte srcField;
        private string pidsField;
        private short fecField;
        private string roField;
        private bool fecFieldSpecified;
        private bool thumbnailField;
        private bool thumbnailFieldSpecified;
        private ushort numberField;

        public string specinv
        {
            get
            {
                return this.specinvField;
            }
            set
            {
                this.specinvField = value;
            }
        }

        public string x_pmt
        {
            get
            {
                return this.x_pmtField;
            }
            set
            {
                this.x_pmtField = value;
            }
        }

        public string x_ci
        {
            get
            {
                return this.x_ciField;
            }
            set
            {
                this.x_ciField = value;
            }
        }

        public string bw
        {
            get
            {
                return this.bwField;
            }
            set
            {
                this.bwField = value;
            }
        }

        public string context
        {
            get
            {
                return this.contextField;
            }
            set
            {
                this.contextField = value;
            }
        }

        /// <summary>
        /// XmlIgnore keeps EPGName out of the XML in both directions, so it is null after loading
        /// until code sets it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string EPGName
        {
            get
            {
                return this._epgName;
            }
            set
            {
                _epgName = value;
            }
        }

        /// <summary>
        /// Also ignored by the serializer, so it stays null after loading and is never written out.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string url
        {
            get
            {
                return this._url;
            }
            set
            {
                _url = value;
            }
        }

        public string tuneType
        {
            get
            {
                return this.tuneTypeField;
            }
            set
            {
                this.tuneTypeField = value;
            }
        }

        public string modulation
        {
            get
            {
                return this.modulationField;
            }
            set
            {
                this.modulationField = value;
            }
        }

        public bool visible
        {
            get
            {
                return this.visibleField;
            }
            set
            {
                this.visibleField = value;
            }
        }

        public string type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <summary>
        /// As a ushort, freq can only hold 0 to 65535, and a larger number in the XML makes
        /// deserialization fail; sr below follows the same rule.
        /// </summary>
        public ushort freq
        {
            get
            {
                return this.freqField;
            }
            set
            {
                this.freqField = value;
            }
        }

        public string pol
        {
            get
            {
                return this.polField;
            }
            set
            {
                this.polField = value;
            }
        }

        public ushort sr
        {
            get
            {
                return this.srField;
            }
            set
            {
                this.srField = value;
            }
        }

        /// <summary>
        /// src is a byte, so only values from 0 to 255 can be read into it.
        /// </summary>
        public byte src
        {
            get
            {
                return this.srcField;
            }
            set
            {
                this.srcField = value;
            }
        }

        public string pids
        {
            get
            {
                return this.pidsField;
            }
            set
            {
                this.pidsField = value;
            }
        }

        /// <summary>
        /// fec is written only when fecSpecified is true, because XmlSerializer treats a matching
        /// bool named with the Specified suffix as a presence flag; when reading, the serializer
        /// sets that flag if the fec element is present.
        /// </summary>
        public short fec
        {
            get
            {
                return this.fecField;
            }
            set
            {
                this.fecField = value;
            }
        }

        public string ro
        {
            get
            {
                return this.roField;
            }
            set
            {
                this.roField = value;
            }
        }

        /// <summary>
        /// Pairs with thumbnailSpecified in the same way. When the flag is false the element is
        /// left out on writing, so an absent thumbnail and a false thumbnail both read back as
        /// false here.
        /// </summary>
        public bool thumbnail
        {
            get
            {
                return this.thumbnailField;
            }
            set
            {
                this.thumbnailField = value;
            }
        }

        /// <summary>
        /// The Specified flags carry XmlIgnore so they never become elements themselves. Both
        /// default to false, so a newly built object omits fec and thumbnail until its flag is set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fecSpecified
        {
            get
            {
                return this.fecFieldSpecified;
            }
            set
            {
                this.fecFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool thumbnailSpecified
        {
            get
            {
                return this.thumbnailFieldSpecified;
            }
            set
            {
                this.thumbnailFieldSpecified = value;
            }
        }

        /// <summary>
        /// number is read from and written to an attribute on the channel element instead of a
        /// child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort number
        {
            get
            {
                return this.numberField;
            }
            set
            {
                this.numberField = value;
            }
        }
    }


}
