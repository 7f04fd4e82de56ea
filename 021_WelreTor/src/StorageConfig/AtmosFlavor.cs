/*
 * Defines a serializable, XML-mapped enumeration of three values; Unknown is listed first, so it
 * is the zero default.
 */
namespace WelreTor.StorageConfig {
    using System;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AtmosFlavor {
        
        Unknown,
        
        ATT,
        
        Peer1,
    }

}
