using System;

using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml;
using System.ComponentModel;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;

namespace GartaZo
{
    public class MetadataInfo
    {
        private string type;
        private string value;
        public string Type { get { return type; } }
        public string Value { get { return value; } }

        internal MetadataInfo(XmlNode node)
        {
            type = node.SelectSingleNode("Type").InnerText;
            value = node.SelectSingleNode("Value").InnerText;
        }

        public MetadataInfo(string type, string value)
        {
            this.type = type;
            this.value = value;
        }

        public override string ToString()
        {
            return type + " : " + value;
        }
    }
    /// <summary>
    /// Options for how the audio file will handled during the transcode
    /// </summary>
    public enum AudioTranscodingOptionList
    {
        /// <summary>
        /// Adjust the frame rate to maintain the same duration in the
        /// encoded audio file. By default, the encoded audio file will
        /// maintain the same number of frames as the input audio file.
        /// Both options result in the same duration.
        /// </summary>
        NumberOfFrames = 0,
        /// <summary>
        /// Adjust the frame rate to maintain the same duration in the
        /// encoded audio file. By default, the encoded audio file will
        /// maintain the same number of frames as the input audio file.
        /// Both options result in the same duration.
        /// </summary>
        FrameRate,
        /// <summary>
        /// Adjust the number of channels. By default, the encoded audio
        /// file will maintain the same channel count as the input audio file.
        /// A value of 1 indicates a monoaural audio file while a value of 2
        /// indicates a stereo audio file.
        /// </summary>
        NumberOfChannels,
    }
    /// <summary>
    /// Description of a country. Used in relation to contact information.
    /// </summary>
    public enum Countries
    {

        /// <summary>
        /// United States
        /// </summary>
        UnitedStates = 1,
        /// <summary>
        /// United Arab Emirates
        /// </summary>
        UnitedArabEmirates = 7,
        /// <summary>
        /// Afghanistan
        /// </summary>
        Afghanistan = 8,
        /// <summary>
        /// Antigua And Barbuda
        /// </summary>
        AntiguaAndBarbuda = 9,
        /// <summary>
        /// Anguilla
        /// </summary>
        Anguilla = 10,
        /// <summary>
        /// Albania
        /// </summary>
        Albania = 11,
        /// <summary>
        /// Armenia
        /// </summary>
        Armenia = 12,
        /// <summary>
        /// Netherlands Antilles
        /// </summary>
        NetherlandsAntilles = 13,
        /// <summary>
        /// Angola
        /// </summary>
        Angola = 14,
        /// <summary>
        /// Antarctica
        /// </summary>
        Antarctica = 15,
        /// <summary>
        /// Andorra
        /// </summary>
        Andorra = 16,
        /// <summary>
        /// Argentina
        /// </summary>
        Argentina = 26,
        /// <summary>
        /// American Samoa
        /// </summary>
        AmericanSamoa = 27,
        /// <summary>
        /// Austria
        /// </summary>
        Austria = 28,
        /// <summary>
        /// Australia
        /// </summary>
        Australia = 29,
        /// <summary>
        /// Aruba
        /// </summary>
        Aruba = 30,
        /// <summary>
        /// Åland Islands
        /// </summary>
        AlandIslands = 31,
        /// <summary>
        /// Azerbaijan
        /// </summary>
        Azerbaijan = 32,
        /// <summary>
        /// Bosnia And Herzegovina
        /// </summary>
        BosniaAndHerzegovina = 33,
        /// <summary>
        /// Barbados
        /// </summary>
        Barbados = 34,
        /// <summary>
        /// Bangladesh
        /// </summary>
        Bangladesh = 35,
        /// <summary>
        /// Belgium
        /// </summary>
        Belgium = 36,
        /// <summary>
        /// Burkina Faso
        /// </summary>
        BurkinaFaso = 37,
        /// <summary>
        /// Bulgaria
        /// </summary>
        Bulgaria = 38,
        /// <summary>
        /// Bahrain
        /// </summary>
        Bahrain = 39,
        /// <summary>
        /// Burundi
        /// </summary>
        Burundi = 40,
        /// <summary>
        /// Benin
        /// </summary>
        Benin = 41,
        /// <summary>
        /// Bermuda
        /// </summary>
        Bermuda = 42,
        /// <summary>
        /// Brunei Darussalam
        /// </summary>
        BruneiDarussalam = 43,
        /// <summary>
        /// Bolivia
        /// </summary>
        Bolivia = 44,
        /// <summary>
        /// Brazil
        /// </summary>
        Brazil = 45,
        /// <summary>
        /// Bahamas
        /// </summary>
        Bahamas = 46,
        /// <summary>
        /// Bhutan
        /// </summary>
        Bhutan = 47,
        /// <summary>
        /// Bouvet Island
        /// </summary>
        BouvetIsland = 48,
        /// <summary>
        /// Botswana
        /// </summary>
        Botswana = 49,
        /// <summary>
        /// Belarus
        /// </summary>
        Belarus = 50,
        /// <summary>
        /// Belize
        /// </summary>
        Belize = 51,
        /// <summary>
        /// Canada
        /// </summary>
        Canada = 52,
        /// <summary>
        /// Cocos (Keeling) Islands
        /// </summary>
        CocosKeelingIslands = 53,
        /// <summary>
        /// The Democratic Republic of the Congo
        /// </summary>
        TheDemocraticRepublicOfTheCongo = 54,
        /// <summary>
        /// Central African Republic
        /// </summary>
        CentralAfricanRepublic = 55,
        /// <summary>
        /// Congo
        /// </summary>
        Congo = 56,
        /// <summary>
        /// Switzerland
        /// </summary>
        Switzerland = 57,
        /// <summary>
        /// Cote d'Ivoire
        /// </summary>
        CotedIvoire = 58,
        /// <summary>
        /// Cook Islands
        /// </summary>
        CookIslands = 59,
        /// <summary>
        /// Chile
        /// </summary>
        Chile = 60,
        /// <summary>
        /// Cameroon
        /// </summary>
        Cameroon = 61,
        /// <summary>
        /// China
        /// </summary>
        China = 62,
        /// <summary>
        /// Colombia
        /// </summary>
        Colombia = 63,
        /// <summary>
        /// Costa Rica
        /// </summary>
        CostaRica = 64,
        /// <summary>
        /// Cuba
        /// </summary>
        Cuba = 65,
        /// <summary>
        /// Cape Verde
        /// </summary>
        CapeVerde = 66,
        /// <summary>
        /// Christmas Island
        /// </summary>
        ChristmasIsland = 67,
        /// <summary>
        /// Cyprus
        /// </summary>
        Cyprus = 68,
        /// <summary>
        /// Czech Republic
        /// </summary>
        CzechRepublic = 69,
        /// <summary>
        /// Germany
        /// </summary>
        Germany = 70,
        /// <summary>
        /// Djibouti
        /// </summary>
        Djibouti = 71,
        /// <summary>
        /// Denmark
        /// </summary>
        Denmark = 72,
        /// <summary>
        /// Dominica
        /// </summary>
        Dominica = 73,
        /// <summary>
        /// Dominican Republic
        /// </summary>
        DominicanRepublic = 74,
        /// <summary>
        /// Algeria
        /// </summary>
        Algeria = 75,
        /// <summary>
        /// Ecuador
        /// </summary>
        Ecuador = 76,
        /// <summary>
        /// Estonia
        /// </summary>
        Estonia = 77,
        /// <summary>
        /// Egypt
        /// </summary>
        Egypt = 78,
        /// <summary>
        /// Western Sahara
        /// </summary>
        WesternSahara = 79,
        /// <summary>
        /// Eritrea
        /// </summary>
        Eritrea = 80,
        /// <summary>
        /// Spain
        /// </summary>
        Spain = 81,
        /// <summary>
        /// Ethiopia
        /// </summary>
        Ethiopia = 82,
        /// <summary>
        /// Finland
        /// </summary>
        Finland = 83,
        /// <summary>
        /// Fiji
        /// </summary>
        Fiji = 84,
        /// <summary>
        /// Falkland Islands (Malvinas)
        /// </summary>
        FalklandIslandsMalvinas = 85,
        /// <summary>
        /// Federated States Of Micronesia
        /// </summary>
        FederatedStatesOfMicronesia = 86,
        /// <summary>
        /// Faroe Islands
        /// </summary>
        FaroeIslands = 87,
        /// <summary>
        /// France
        /// </summary>
        France = 88,
        /// <summary>
        /// Gabon
        /// </summary>
        Gabon = 89,
        /// <summary>
        /// United Kingdom
        /// </summary>
        UnitedKingdom = 90,
        /// <summary>
        /// Grenada
        /// </summary>
        Grenada = 91,
        /// <summary>
        /// Georgia
        /// </summary>
        Georgia = 92,
        /// <summary>
        /// French Guiana
        /// </summary>
        FrenchGuiana = 93,
        /// <summary>
        /// Guernsey
        /// </summary>
        Guernsey = 94,
        /// <summary>
        /// Ghana
        /// </summary>
        Ghana = 95,
        /// <summary>
        /// Gibraltar
        /// </summary>
        Gibraltar = 96,
        /// <summary>
        /// Greenland
        /// </summary>
        Greenland = 97,
        /// <summary>
        /// Gambia
        /// </summary>
        Gambia = 98,
        /// <summary>
        /// Guinea
        /// </summary>
        Guinea = 99,
        /// <summary>
        /// Guadeloupe
        /// </summary>
        Guadeloupe = 100,
        /// <summary>
        /// Equatorial Guinea
        /// </summary>
        EquatorialGuinea = 101,
        /// <summary>
        /// Greece
        /// </summary>
        Greece = 102,
        /// <summary>
        /// South Georgia And The South Sandwich Islands
        /// </summary>
        SouthGeorgiaAndTheSouthSandwichIslands = 103,
        /// <summary>
        /// Guatemala
        /// </summary>
        Guatemala = 104,
        /// <summary>
        /// Guam
        /// </summary>
        Guam = 105,
        /// <summary>
        /// Guinea-Bissau
        /// </summary>
        GuineaBissau = 106,
        /// <summary>
        /// Guyana
        /// </summary>
        Guyana = 107,
        /// <summary>
        /// Hong Kong
        /// </summary>
        HongKong = 108,
        /// <summary>
        /// Heard Island And McDonald Islands
        /// </summary>
        HeardIslandAndMcDonaldIslands = 109,
        /// <summary>
        /// Honduras
        /// </summary>
        Honduras = 110,
        /// <summary>
        /// Croatia
        /// </summary>
        Croatia = 111,
        /// <summary>
        /// Haiti
        /// </summary>
        Haiti = 112,
        /// <summary>
        /// Hungary
        /// </summary>
        Hungary = 113,
        /// <summary>
        /// Indonesia
        /// </summary>
        Indonesia = 114,
        /// <summary>
        /// Ireland
        /// </summary>
        Ireland = 115,
        /// <summary>
        /// Israel
        /// </summary>
        Israel = 116,
        /// <summary>
        /// Isle of Man
        /// </summary>
        IsleOfMan = 117,
        /// <summary>
        /// India
        /// </summary>
        India = 118,
        /// <summary>
        /// British Indian Ocean Territory
        /// </summary>
        BritishIndianOceanTerritory = 119,
        /// <summary>
        /// Iraq
        /// </summary>
        Iraq = 120,
        /// <summary>
        /// Islamic Republic of Iran
        /// </summary>
        IslamicRepublicOfIran = 121,
        /// <summary>
        /// Iceland
        /// </summary>
        Iceland = 122,
        /// <summary>
        /// Italy
        /// </summary>
        Italy = 123,
        /// <summary>
        /// Jersey
        /// </summary>
        Jersey = 124,
        /// <summary>
        /// Jamaica
        /// </summary>
        Jamaica = 125,
        /// <summary>
        /// Jordan
        /// </summary>
        Jordan = 126,
        /// <summary>
        /// Japan
        /// </summary>
        Japan = 127,
        /// <summary>
        /// Kenya
        /// </summary>
        Kenya = 128,
        /// <summary>
        /// Kyrgyzstan
        /// </summary>
        Kyrgyzstan = 129,
        /// <summary>
        /// Cambodia
        /// </summary>
        Cambodia = 130,
        /// <summary>
        /// Kiribati
        /// </summary>
        Kiribati = 131,
        /// <summary>
        /// Comoros
        /// </summary>
        Comoros = 132,
        /// <summary>
        /// Saint Kitts And Nevis
        /// </summary>
        SaintKittsAndNevis = 133,
        /// <summary>
        /// Democratic People's Republic Of Korea
        /// </summary>
        DemocraticPeoplesRepublicOfKorea = 134,
        /// <summary>
        /// Republic Of Korea
        /// </summary>
        RepublicOfKorea = 135,
        /// <summary>
        /// Kuwait
        /// </summary>
        Kuwait = 136,
        /// <summary>
        /// Cayman Islands
        /// </summary>
        CaymanIslands = 137,
        /// <summary>
        /// Kazakhstan
        /// </summary>
        Kazakhstan = 138,
        /// <summary>
        /// Lao People's Democratic Republic
        /// </summary>
        LaoPeoplesDemocraticRepublic = 139,
        /// <summary>
        /// Lebanon
        /// </summary>
        Lebanon = 140,
        /// <summary>
        /// Saint Lucia
        /// </summary>
        SaintLucia = 141,
        /// <summary>
        /// Liechtenstein
        /// </summary>
        Liechtenstein = 142,
        /// <summary>
        /// Sri Lanka
        /// </summary>
        SriLanka = 143,
        /// <summary>
        /// Liberia
        /// </summary>
        Liberia = 144,
        /// <summary>
        /// Lesotho
        /// </summary>
        Lesotho = 145,
        /// <summary>
        /// Lithuania
        /// </summary>
        Lithuania = 146,
        /// <summary>
        /// Luxembourg
        /// </summary>
        Luxembourg = 147,
        /// <summary>
        /// Latvia
        /// </summary>
        Latvia = 148,
        /// <summary>
        /// Libyan Arab Jamahiriya
        /// </summary>
        LibyanArabJamahiriya = 149,
        /// <summary>
        /// Morocco
        /// </summary>
        Morocco = 150,
        /// <summary>
        /// Monaco
        /// </summary>
        Monaco = 151,
        /// <summary>
        /// Republic Of Moldova
        /// </summary>
        RepublicOfMoldova = 152,
        /// <summary>
        /// Montenegro
        /// </summary>
        Montenegro = 153,
        /// <summary>
        /// Madagascar
        /// </summary>
        Madagascar = 154,
        /// <summary>
        /// Marshall Islands
        /// </summary>
        MarshallIslands = 155,
        /// <summary>
        /// The Former Yugoslav Republic of Macedonia
        /// </summary>
        TheFormerYugoslavRepublicOfMacedonia = 156,
        /// <summary>
        /// Mali
        /// </summary>
        Mali = 157,
        /// <summary>
        /// Myanmar
        /// </summary>
        Myanmar = 158,
        /// <summary>
        /// Mongolia
        /// </summary>
        Mongolia = 159,
        /// <summary>
        /// Macao
        /// </summary>
        Macao = 160,
        /// <summary>
        /// Northern Mariana Islands
        /// </summary>
        NorthernMarianaIslands = 161,
        /// <summary>
        /// Martinique
        /// </summary>
        Martinique = 162,
        /// <summary>
        /// Mauritania
        /// </summary>
        Mauritania = 163,
        /// <summary>
        /// Montserrat
        /// </summary>
        Montserrat = 164,
        /// <summary>
        /// Malta
        /// </summary>
        Malta = 165,
        /// <summary>
        /// Mauritius
        /// </summary>
        Mauritius = 166,
        /// <summary>
        /// Maldives
        /// </summary>
        Maldives = 167,
        /// <summary>
        /// Malawi
        /// </summary>
        Malawi = 168,
        /// <summary>
        /// Mexico
        /// </summary>
        Mexico = 169,
        /// <summary>
        /// Malaysia
        /// </summary>
        Malaysia = 170,
        /// <summary>
        /// Mozambique
        /// </summary>
        Mozambique = 171,
        /// <summary>
        /// Namibia
        /// </summary>
        Namibia = 172,
        /// <summary>
        /// New Caledonia
        /// </summary>
        NewCaledonia = 173,
        /// <summary>
        /// Niger
        /// </summary>
        Niger = 174,
        /// <summary>
        /// Norfolk Island
        /// </summary>
        NorfolkIsland = 175,
        /// <summary>
        /// Nigeria
        /// </summary>
        Nigeria = 176,
        /// <summary>
        /// Nicaragua
        /// </summary>
        Nicaragua = 177,
        /// <summary>
        /// Netherlands
        /// </summary>
        Netherlands = 178,
        /// <summary>
        /// Norway
        /// </summary>
        Norway = 179,
        /// <summary>
        /// Nepal
        /// </summary>
        Nepal = 180,
        /// <summary>
        /// Nauru
        /// </summary>
        Nauru = 181,
        /// <summary>
        /// Niue
        /// </summary>
        Niue = 182,
        /// <summary>
        /// New Zealand
        /// </summary>
        NewZealand = 183,
        /// <summary>
        /// Oman
        /// </summary>
        Oman = 184,
        /// <summary>
        /// Panama
        /// </summary>
        Panama = 185,
        /// <summary>
        /// Peru
        /// </summary>
        Peru = 186,
        /// <summary>
        /// French Polynesia
        /// </summary>
        FrenchPolynesia = 187,
        /// <summary>
        /// Papua New Guinea
        /// </summary>
        PapuaNewGuinea = 188,
        /// <summary>
        /// Philippines
        /// </summary>
        Philippines = 189,
        /// <summary>
        /// Pakistan
        /// </summary>
        Pakistan = 190,
        /// <summary>
        /// Poland
        /// </summary>
        Poland = 191,
        /// <summary>
        /// Saint Pierre And Miquelon
        /// </summary>
        SaintPierreAndMiquelon = 192,
        /// <summary>
        /// Pitcairn
        /// </summary>
        Pitcairn = 193,
        /// <summary>
        /// Puerto Rico
        /// </summary>
        PuertoRico = 194,
        /// <summary>
        /// The Palestinian Territory, Occupied
        /// </summary>
        PalestinianTerritoryOccupied = 195,
        /// <summary>
        /// Portugal
        /// </summary>
        Portugal = 196,
        /// <summary>
        /// Palau
        /// </summary>
        Palau = 197,
        /// <summary>
        /// Paraguay
        /// </summary>
        Paraguay = 198,
        /// <summary>
        /// Qatar
        /// </summary>
        Qatar = 199,
        /// <summary>
        /// Reunion
        /// </summary>
        Reunion = 200,
        /// <summary>
        /// Romania
        /// </summary>
        Romania = 201,
        /// <summary>
        /// Serbia
        /// </summary>
        Serbia = 202,
        /// <summary>
        /// Russian Federation
        /// </summary>
        RussianFederation = 203,
        /// <summary>
        /// Rwanda
        /// </summary>
        Rwanda = 204,
        /// <summary>
        /// Saudi Arabia
        /// </summary>
        SaudiArabia = 205,
        /// <summary>
        /// Solomon Islands
        /// </summary>
        SolomonIslands = 206,
        /// <summary>
        /// Seychelles
        /// </summary>
        Seychelles = 207,
        /// <summary>
        /// Sudan
        /// </summary>
        Sudan = 208,
        /// <summary>
        /// Sweden
        /// </summary>
        Sweden = 209,
        /// <summary>
        /// Singapore
        /// </summary>
        Singapore = 210,
        /// <summary>
        /// Saint Helena
        /// </summary>
        SaintHelena = 211,
        /// <summary>
        /// Slovenia
        /// </summary>
        Slovenia = 212,
        /// <summary>
        /// Svalbard And Jan Mayen
        /// </summary>
        SvalbardAndJanMayen = 213,
        /// <summary>
        /// Slovakia
        /// </summary>
        Slovakia = 214,
        /// <summary>
        /// Sierra Leone
        /// </summary>
        SierraLeone = 215,
        /// <summary>
        /// San Marino
        /// </summary>
        SanMarino = 216,
        /// <summary>
        /// Senegal
        /// </summary>
        Senegal = 217,
        /// <summary>
        /// Somalia
        /// </summary>
        Somalia = 218,
        /// <summary>
        /// Suriname
        /// </summary>
        Suriname = 219,
        /// <summary>
        /// São Tomé And Príncipe
        /// </summary>
        SaoTomeAndPrincipe = 220,
        /// <summary>
        /// El Salvador
        /// </summary>
        ElSalvador = 221,
        /// <summary>
        /// Syrian Arab Republic
        /// </summary>
        SyrianArabRepublic = 222,
        /// <summary>
        /// Swaziland
        /// </summary>
        Swaziland = 223,
        /// <summary>
        /// Turks And Caicos Islands
        /// </summary>
        TurksAndCaicosIslands = 224,
        /// <summary>
        /// Chad
        /// </summary>
        Chad = 225,
        /// <summary>
        /// French Southern Territories
        /// </summary>
        FrenchSouthernTerritories = 226,
        /// <summary>
        /// Togo
        /// </summary>
        Togo = 227,
        /// <summary>
        /// Thailand
        /// </summary>
        Thailand = 228,
        /// <summary>
        /// Tajikistan
        /// </summary>
        Tajikistan = 229,
        /// <summary>
        /// Tokelau
        /// </summary>
        Tokelau = 230,
        /// <summary>
        /// Timor-Leste
        /// </summary>
        TimorLeste = 231,
        /// <summary>
        /// Turkmenistan
        /// </summary>
        Turkmenistan = 232,
        /// <summary>
        /// Tunisia
        /// </summary>
        Tunisia = 233,
        /// <summary>
        /// Tonga
        /// </summary>
        Tonga = 234,
        /// <summary>
        /// Turkey
        /// </summary>
        Turkey = 235,
        /// <summary>
        /// Trinidad and Tobago
        /// </summary>
        TrinidadAndTobago = 236,
        /// <summary>
        /// Tuvalu
        /// </summary>
        Tuvalu = 237,
        /// <summary>
        /// Province of China Taiwan
        /// </summary>
        ProvinceOfChinaTaiwan = 238,
        /// <summary>
        /// United Republic of Tanzania
        /// </summary>
        UnitedRepublicOfTanzania = 239,
        /// <summary>
        /// Ukraine
        /// </summary>
        Ukraine = 240,
        /// <summary>
        /// Uganda
        /// </summary>
        Uganda = 241,
        /// <summary>
        /// United States Minor Outlying Islands
        /// </summary>
        UnitedStatesMinorOutlyingIslands = 242,
        /// <summary>
        /// Uruguay
        /// </summary>
        Uruguay = 244,
        /// <summary>
        /// Uzbekistan
        /// </summary>
        Uzbekistan = 245,
        /// <summary>
        /// Holy See (Vatican City State)
        /// </summary>
        HolySeeVaticanCityState = 246,
        /// <summary>
        /// Saint Vincent and the Grenadines
        /// </summary>
        SaintVincentAndTheGrenadines = 247,
        /// <summary>
        /// Venezuela
        /// </summary>
        Venezuela = 248,
        /// <summary>
        /// Virgin Islands, British
        /// </summary>
        VirginIslandsBritish = 249,
        /// <summary>
        /// Virgin Islands, U.S.
        /// </summary>
        VirginIslandsUS = 250,
        /// <summary>
        /// Viet Nam
        /// </summary>
        VietNam = 251,
        /// <summary>
        /// Vanuatu
        /// </summary>
        Vanuatu = 252,
        /// <summary>
        /// Wallis and Futuna
        /// </summary>
        WallisAndFutuna = 253,
        /// <summary>
        /// Samoa
        /// </summary>
        Samoa = 254,
        /// <summary>
        /// Yemen
        /// </summary>
        Yemen = 255,
        /// <summary>
        /// Mayotte
        /// </summary>
        Mayotte = 256,
        /// <summary>
        /// South Africa
        /// </summary>
        SouthAfrica = 257,
        /// <summary>
        /// Zambia
        /// </summary>
        Zambia = 258,
        /// <summary>
        /// Zimbabwe
        /// </summary>
        Zimbabwe = 259,
    }
    /// <summary>
    /// Email format for used for Notifications
    /// </summary>
    public enum EmailFormat
    {
        /// <summary>
        /// Text only
        /// </summary>
        Text = 1,
        /// <summary>
        /// HTML formatted
        /// </summary>
        HTML = 2
    }
    /// <summary>
    /// Type of file
    /// </summary>
    public enum FileType
    {
        Nill = 0,
        Unassigned = 1,
        Image = 2,
        Video = 3,
        Audio = 4,
        Document = 5,
        Executable = 6,
        Archive = 7,
        VideoPlaylist = 8,
        AudioPlaylist = 9
    }
    /// <summary>
    /// Image flip type
    /// </summary>
    public enum FlipType
    {
        FlipNone = 0,
        FlipHorizontal,
        FlipVertical,
        FlipHorizontalVertical
    }
    /// <summary>
    /// List of sort options for retrieving folder listing
    /// </summary>
    public enum FolderSortCode
    {
        /// <summary>
        /// Sort by the name of the object
        /// </summary>
        Name = 0,
        /// <summary>
        /// Sort by the date it was created
        /// </summary>
        CreatedDate,
        /// <summary>
        /// Sort by the amount of bytes it has
        /// </summary>
        SizeBytes,
        /// <summary>
        /// Sort by the type of file
        /// </summary>
        FileType
    }
    /// <summary>
    /// Features that limits can be set upon.
    /// </summary>
    public enum LimitFeature
    {
        /// <summary>
        /// Identifies the total amount of storage space that the account is
        /// allowed to allocate. The storage amount is specified in bytes.
        /// A value of 0 indicates that the account has unlimited access.
        /// </summary>
        StorageAmount,
        /// <summary>
        /// Identifies the maximum amount of bandwidth that the account is
        /// allowed to download per day. The download bandwidth is specified
        /// in bytes. A value of -1 indicates that the account has unlimited
        /// access. A value of 0 indicates that the account has no service.
        /// </summary>
        DownloadBandwidthAmount,
        /// <summary>
        /// Identifies the maximum size of a file that can be downloaded.
        /// The maximum file size is specified in bytes. A value of -1
        /// indicates that the account has unlimited downloads.
        /// </summary>
        FileSizeDownloadLimit,
        /// <summary>
        /// Identifies the maximum amount of bandwidth that the account is
        /// allowed to upload per day. The upload bandwidth is specified
        /// in bytes. A value of -1 indicates that the account has unlimited
        /// access.
        /// </summary>
        UploadBandwidthAmount
    }
    /// <summary>
    /// Flavor of Brasavex.
    /// </summary>
    public enum BrasavexFlavor
    {
        Brasavex = 0,
        SmartCloud,
    }

    /// <summary>
    /// Values of ResponseCodes
    /// </summary>
    public enum ResponseCode
    {
        /// <summary>
        /// Operation was successful.
        /// </summary>
        OK = 0,
        /// <summary>
        /// A required parameter is missing in the request.
        /// </summary>
        MissingRequiredParameter = 100,
        /// <summary>
        /// A parameter in the request is invalid.
        /// </summary>
        InvalidParameter = 101,
        /// <summary>
        /// Invalid Request or operation not supported.
        /// </summary>
        UnsupportedOperation = 160,
        /// <summary>
        /// Invalid Account Request. Invalid URL.
        /// </summary>
        InvalidURL = 161,
        /// <summary>
        /// Invalid contact number.
        /// </summary>
        InvalidContact = 200,
        /// <summary>
        /// Parameter beyond specified limit.
        /// </summary>
        ParameterOutOfAcceptedRange = 50103,
        /// <summary>
        /// Invalid Payment Option Account ID. Invalid Payment Transaction ID.
        /// </summary>
        InvalidPayment = 55001,
        /// <summary>
        /// Credit Card Charge Failure
        /// </summary>
        CreditCardChargeFailed = 55100,
        /// <summary>
        /// Create Account Failed.
        /// </summary>
        CreateAccountFailed = 65001,
        /// <summary>
        /// Create Account Contact Failed.
        /// </summary>
        CreateAccountContactFailed = 65002,
        /// <summary>
        /// Application key is invalid.
        /// </summary>
        InvalidAppKey = 65004,
        /// <summary>
        /// Account Type is Invalid.
        /// </summary>
        InvalidAccountType = 65005,
        /// <summary>
        /// User Name is not unique under specified AppID.
        /// </summary>
        DuplicateUserNameUnderAppKey = 65006,
        /// <summary>
        /// Application name already exists under this account.
        /// </summary>
        DuplicateAppName = 65007,
        /// <summary>
        /// Page size exceeds the maximum allowed size (101)
        /// </summary>
        PageSizeExceedsLimit = 65008,
        /// <summary>
        /// Account has been deleted or expired.
        /// </summary>
        DeletedAccount = 65009,
        /// <summary>
        /// Account status is invalid.
        /// </summary>
        InvalidStatus = 65010,
        /// <summary>
        /// Cannot set 'user password' attribute: Password recovery question/answer does not match.
        /// </summary>
        InvalidSecurityResponse = 65011,
        /// <summary>
        /// Invalid User Name / Password.
        /// </summary>
        InvalidUserNameOrPassword = 65012,
        /// <summary>
        /// Master account name already exists. 
        /// </summary>
        DuplicateMasterAccountUserName = 65016,
        /// <summary>
        /// The PageNumber exceeds the page count value. 
        /// </summary>
        PageNumberExceeded = 65017,
        /// <summary>
        /// Invalid contact parameters.
        /// </summary>
        InvalidContactParameter = 65101,
        /// <summary>
        /// Application name not found.
        /// </summary>
        AppNameNotFound = 65102,
        /// <summary>
        /// User Name not found under specified AppID.
        /// </summary>
        UserNameNotFoundUnderAppKey = 65103,
        /// <summary>
        /// User Name not found.
        /// </summary>
        UserNameNotFound = 65104,
        /// <summary>
        /// User name cannot contain invalid characters: #%?+
        /// </summary>
        InvalidUsernameCharacter = 65105,
        /// <summary>
        /// Specified Folder not found.
        /// </summary>
        FolderNotFound = 70001,
        /// <summary>
        /// Specified file not found.
        /// </summary>
        FileNotFound = 70002,
        /// <summary>
        /// File / Folder not found.
        /// </summary>
        PathNotFound = 70003,
        /// <summary>
        /// Folder/File already exists or parameter is too long.
        /// </summary>
        AlreadyExists = 70004,
        /// <summary>
        /// Specified path has invalid characters.
        /// </summary>
        InvalidPath = 70005,
        /// <summary>
        /// Path not found.
        /// </summary>
        DownloadPathNotFound = 70006,
        /// <summary>
        /// Specified Metadata does not exist.
        /// </summary>
        MetadataDoesNotExist = 70007,
        /// <summary>
        /// Folder already exists.
        /// </summary>
        FolderAlreadyExists = 70008,
        /// <summary>
        /// Specified path beyond 1024 character limit.
        /// </summary>
        PathTooLong = 70009,
        /// <summary>
        /// Name of File/Folders cannot be longer than 256 characters.
        /// </summary>
        FileFolderNameTooLong = 70010,
        /// <summary>
        /// This item is already shared.
        /// </summary>
        ItemAlreadyShared = 70012,
        /// <summary>
        /// Specified path is not shared.
        /// </summary>
        PathNotShared = 70013,
        /// <summary>
        /// Maximum number of results not between (1-50).
        /// </summary>
        MaxResultsExceeded = 70015,
        /// <summary>
        /// Parameter 'query' is required.
        /// </summary>
        InvalidSearchParameter = 70016,
        /// <summary>
        /// Metadata already exists.
        /// </summary>
        MetadataAlreadyExists = 70019,
        /// <summary>
        /// Path not given.
        /// </summary>
        NullOrEmptyPath = 70101,
        /// <summary>
        /// Path contains one or more invalid characters.
        /// </summary>
        InvalidPathCharacter = 70102,
        /// <summary>
        /// Invalid absolute path.
        /// </summary>
        InvalidAbsolutePath = 70103,
        /// <summary>
        /// Invalid relative path.
        /// </summary>
        InvalidRelativePath = 70104,
        /// <summary>
        /// The file was transferred without receiving an error, but the changes committed do not match the originally submitted file.
        /// </summary>
        FileIntegrityError = 70106,
        /// <summary>
        /// The length of key or value is 0 or exceeds limit of 512.
        /// </summary>
        InvalidMetadata = 70107,
        /// <summary>
        /// The byte range supplied in a Range header cannot be satisfied.
        /// </summary>
        RangeNotSatisfiable = 70108,
        /// <summary>
        /// Parameter 'path' shouldn't have less than two directory levels.
        /// </summary>
        PathTooShort = 70109,
        /// <summary>
        /// File is offline. Please try again later.
        /// </summary>
        FileOffline = 70110,
        /// <summary>
        /// The specified image dimensions are invalid.
        /// </summary>
        InvalidImageDimensions = 70111,
        /// <summary>
        /// The RotateFlip enumeration member specified is not one of the following valid values: RotateNoneFlipNone, Rotate90FlipNone, Rotate180FlipNone, Rotate270FlipNone, RotateNoneFlipX, Rotate90FlipX, Rotate180FlipX, or Rotate270FlipX,RotateNoneFlipY, Rotate90FlipY, Rotate180FlipY, Rotate270FlipY, RotateNoneFlipXY, Rotate90FlipXY, Rotate180FlipXY, or Rotate270FlipXY.
        /// </summary>
        InvalidRotateFlipType = 70112,
        /// <summary>
        /// The file type is invalid.
        /// </summary>
        InvalidFileType = 70113,
        /// <summary>
        /// The file/folder name has invalid characters.
        /// </summary>
        InvalidFileFolderNameCharacter = 70114,
        /// <summary>
        /// Specified tag is not found.
        /// </summary>
        TagNotFound = 70115,
        /// <summary>
        /// Invalid image.
        /// </summary>
        InvalidImage = 70116,
        /// <summary>
        /// Invalid date range.
        /// </summary>
        InvalidDateRange = 70117,
        /// <summary>
        /// Invalid size range.
        /// </summary>
        InvalidSizeRange = 70118,
        /// <summary>
        /// Tag cannot contain the pound sign (#) or ampersand (&amp;).
        /// </summary>
        InvalidTagCharacter = 70119,
        /// <summary>
        /// There was an error during sideload
        /// </summary>
        SideloadError = 70120,
        /// <summary>
        /// The upload request was malformed or expired.
        /// </summary>
        InvalidUploadRequest = 70121,
        /// <summary>
        /// The upload was aborted.
        /// </summary>
        UploadAborted = 70122,
        /// <summary>
        /// The image format of the destination file does not match the extension.
        /// </summary>
        InvalidImageFormat = 70123,
        /// <summary>
        /// The specified transcoding options cannot be used with the requested file extension.
        /// </summary>
        InvalidTranscodeOutput = 70124,
        /// <summary>
        /// The image format of the destination file does not match the extension.
        /// </summary>
        InvalidFileFormat = 70125,
        /// <summary>
        /// The transcode failed due to an error.
        /// </summary>
        TranscodeFailed = 70126,
        /// <summary>
        /// The virtual zone name already exists.
        /// </summary>
        DuplicateVirtualZone = 75001,
        /// <summary>
        /// Virtual zone mapping to child account without a specified app. 
        /// </summary>
        VitualZoneMappedToChildAccountWithoutApp = 75002,
        /// <summary>
        /// Login Failed.
        /// </summary>
        LoginFailed = 80001,
        /// <summary>
        /// Terms of Service not accepted.
        /// </summary>
        AccessDenied = 80003,
        /// <summary>
        /// Invalid Master Account ID.
        /// </summary>
        InvalidMasterAccountID = 80004,
        /// <summary>
        /// Invalid Billable Account ID.
        /// </summary>
        InvalidBillableAccountID = 80005,
        /// <summary>
        /// Invalid Session token. Also when session time limit hits the Maximum number of hours
        /// </summary>
        SessionNotFound = 80006,
        /// <summary>
        /// Account has expired
        /// </summary>
        AccountExpired = 80007,
        /// <summary>
        /// You have exceeded your storage space.
        /// </summary>
        OutOfBytes = 80015,
        /// <summary>
        /// The destination has run out of space. Please notify the owner of the destination folder.
        /// </summary>
        OutOfBytesNonOwner = 80016,
        /// <summary>
        /// Login Refused - IP Restrict (80018)
        /// </summary>
        InvalidIPAddress = 80018,
        /// <summary>
        /// Maximum Download File Size Limit Exceeded.
        /// </summary>
        DownloadFileSizeLimitExceded = 80019,
        /// <summary>
        /// Maximum Upload Bandwidth Limit Exceeded.
        /// </summary>
        UploadBandwidthLimitExceeded = 80020,
        /// <summary>
        /// You have exceeded your storage space.
        /// </summary>
        StorageLimitExceeded = 80021,
        /// <summary>
        /// Limit already exceeded. 
        /// </summary>
        LimitAlreadyExceeded = 80022,
        /// <summary>
        /// Invalid Access token.
        /// </summary>
        InvalidAccessToken = 80023,
        /// <summary>
        /// Invalid or Expired Session.
        /// </summary>
        InvalidSessionToken = 80101,
        /// <summary>
        /// Invalid or Expired Credentials.
        /// </summary>
        ExpiredAccessToken = 80102,
        /// <summary>
        /// Invalid download token
        /// </summary>
        InvalidDownloadToken = 80103,
        /// <summary>
        /// IP Address is restricted.
        /// </summary>
        RestrictedIPAddress = 80104,
        /// <summary>
        /// Unable to access storage.
        /// </summary>
        StorageNotAvailable = 85001,
        /// <summary>
        /// Unable to access upload/download server.
        /// </summary>
        ServerNotFound = 85003,
        /// <summary>
        /// Configuration Error.
        /// </summary>
        Configuration = 90001,
        /// <summary>
        /// SSL required.
        /// </summary>
        SSLRequired = 90002,
        /// <summary>
        /// Database Error.
        /// </summary>
        Database = 100001,
    }
    /// <summary>
    /// Rotation type of an image
    /// </summary>
    public enum RotateType
    {
        RotateNone = 0,
        Rotate90,
        Rotate180,
        Rotate270
    }
    /// <summary>
    /// Options for how the video file will handled during the transcode
    /// </summary>
    public enum VideoTranscodingOptionList
    {
        /// <summary>
        /// Adjust the frame rate to maintain the same duration in the
        /// encoded video file. By default, the encoded video file will
        /// maintain the same number of frames as the input video file.
        /// Both options result in the same duration.
        /// </summary>
        NumberOfFrames = 0,
        /// <summary>
        /// Adjust the frame rate to maintain the same duration in the
        /// encoded video file. By default, the encoded video file will
        /// maintain the same number of frames as the input video file.
        /// Both options result in the same duration.
        /// </summary>
        FrameRate,
        /// <summary>
        /// Width of the encoded video in pixels. If not specified, the
        /// width of the encoded video will be based on the height and
        /// the input file's aspect ratio.
        /// </summary>
        Width,
        /// <summary>
        /// Height of the encoded video in pixels. If not specified, the
        /// height of the encoded video will be based on the width and
        /// the input file's aspect ratio.
        /// </summary>
        Height,
        /// <summary>
        /// Aspect ratio of the encoded video. If both a width and height
        /// are specified, the aspect ratio is ignored. By default, the
        /// aspect ratio of the encoded video is the same as the input
        /// video.
        /// </summary>
        AspectRatio,
    }
}
namespace GartaZo.WSTransfer
{
    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void AppendFileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void UploadFileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}

namespace GartaZo.WSIMFS
{
    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void CopyFilesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void CopyFoldersCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void CreateFoldersCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void DeleteFilesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void DeleteFoldersCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetDownloadLinksCompletedEventHandler(object sender, GetDownloadLinksCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetDownloadNodesCompletedEventHandler(object sender, GetDownloadNodesCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetStorageNodeCompletedEventHandler(object sender, GetStorageNodeCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetUploadNodeCompletedEventHandler(object sender, GetUploadNodeCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ListFolderCompletedEventHandler(object sender, ListFolderCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void MoveFilesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void MoveFoldersCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void RenameFileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void RenameFolderCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void SearchFileSystemCompletedEventHandler(object sender, SearchFileSystemCompletedEventArgs e);

    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void SideloadCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
