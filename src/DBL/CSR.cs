/*
 * Builds a certificate signing request for a device. It first checks that CSR.csr under
 * cCookies.AppPath loads and carries an extension request. It then assembles a new extension
 * request from the caller's identifiers, generates a fresh secp256k1 key, and signs the request
 * with it. The PEM request and the JWK text of the key are each UTF-8 encoded, then base64 encoded
 * into the returned entity. Any failing step returns null instead.
 */
using System.Text;
using Chilkat;

namespace ZATCA.DBL
{
    public class CSR
    {
        /// <param name="PCID">Production Id</param>
        /// <param name="CompanyDivision">Branch Name</param>
        /// <param name="DeviceName">Ipdate</param>
        /// <param name="City">Branch City</param>
        /// <param name="CompanyName">Registered company name, as on the tax certificate</param>
        /// <param name="SysInvType"> 0=Simplified   1=Standard    2= Both</param>
        public Entity.CSR Create(string PCID, string CompanyDivision, string DeviceName, string City, string VATNO, string CompanyName, int SysInvType)
        {
            ZATCA.Entity.CSR csr = new Entity.CSR();


            // CRN starts as "1100", the same value as SysInvType 2, so a SysInvType outside 0 to 2
            // is treated like 2. For example, 0 gives "0100" and 1 gives "1000".
            string CRN = "1100";

            switch (SysInvType)
            {
                case 0:
                    {
                        CRN = "0100";
                        break;
                    }
                case 1:
                    {
                        CRN = "1000";
                        break;
                    }
                case 2:
                    {
                        CRN = "1100";
                        break;
                    }
            }

            #region Read CSR And And Extract the ExtensionRequest



            Chilkat.StringBuilder sbCsr = new Chilkat.StringBuilder();
            // A missing or unparsable CSR.csr, or one without an extension request, makes Create
            // return null before any key is generated.
            bool success = sbCsr.LoadFile($"{cCookies.AppPath}/CSR.csr", "utf-8");
            if (!success) { return null; }

            Chilkat.Csr csr_chilkat = new Csr();
            success = csr_chilkat.LoadCsrPem(sbCsr.GetAsString());
            if (!success) { return null; }

            //get the ExtensionRequest XML out of the CSR
            Chilkat.Xml xml = new Chilkat.Xml();
            success = csr_chilkat.GetExtensionRequest(xml);
            if (!success) { return null; }

            string Template_Name = "ZATCA-Code-Signing";


            // The template name is the printable value paired with the first OID below, so the
            // same inputs produce a different request when cCookies.Is_Simulation() is true.
            if (cCookies.Is_Simulation())
                Template_Name = "PREZATCA-Code-Signing";

            // A fresh "set" element is built here, and this XML, not the one read from the file,
            // is what SetExtensionRequest attaches later.
            xml = new Chilkat.Xml();
            xml.Tag = "set";
            xml.UpdateChildContent("sequence|sequence|oid", "1.3.6.1.4.1.311.20.2");
            xml.UpdateChildContent("sequence|sequence|asnOctets|printable", Template_Name);


            xml.UpdateChildContent("sequence|sequence[1]|oid", "2.5.29.17");
            // The five set entries written below sit inside this contextSpecific node. The index
            // in set[n] picks each sibling, so changing an index changes which OID is paired with
            // which value.
            xml.UpdateAttrAt("sequence|sequence[1]|asnOctets|sequence|contextSpecific", true, "tag", "4");
            xml.UpdateAttrAt("sequence|sequence[1]|asnOctets|sequence|contextSpecific", true, "constructed", "1");

            xml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set|sequence|oid", "2.5.4.4");
            // The three numbered fields are joined with '|' and end with PCID; for example, PCID
            // "P7" gives "1-melteRo|2-V01|3-P7".
            xml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set|sequence|utf8", "1-melteRo|2-V01|3-" + PCID);
            xml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[1]|sequence|oid", "0.9.2342.19200300.100.1.1");
            xml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[1]|sequence|utf8", VATNO);

            xml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[2]|sequence|oid", "2.5.4.12");
            xml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[2]|sequence|utf8", CRN);

            xml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[3]|sequence|oid", "2.5.4.26");
            xml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[3]|sequence|utf8", City);

            xml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[4]|sequence|oid", "2.5.4.15");
            xml.UpdateChildContent("sequence|sequence[1]|asnOctets|sequence|contextSpecific|sequence|set[4]|sequence|utf8", "FS");


            #endregion

            // 2.Generate ECC KEY
            #region  Generate ECC Key


            Chilkat.Ecc ecc = new Chilkat.Ecc();
            Chilkat.Prng rng = new Prng();
            // A new random key is made on every call, so the caller must keep the returned pk to
            // use any certificate issued for this request.
            Chilkat.PrivateKey PrivKey = ecc.GenEccKey("secp256k1", rng);
            if (!ecc.LastMethodSuccess)
                return null;

            #endregion

            //3.Write to CSR
            #region csr
            Chilkat.Csr csrv = new Csr();
            csrv.CommonName = DeviceName;
            csrv.Country = "SA";
            csrv.CompanyDivision = CompanyDivision;
            csrv.Company = CompanyName;
            csrv.SetExtensionRequest(xml);
            string eccPrivKeyJwk = PrivKey.GetJwk();

            // To continue with the key, simply reload it into the PrivateKey object when needed.
            Chilkat.PrivateKey privKeyFromJwk = new Chilkat.PrivateKey();
            // The JWK exported here is reloaded to sign the request, so the key returned in pk is
            // the same key that signed the request.
            privKeyFromJwk.LoadJwk(eccPrivKeyJwk);

            string csrPem = csrv.GenCsrPem(privKeyFromJwk);
            if (!csrv.LastMethodSuccess)
                return null;

            Chilkat.BinData bd = new Chilkat.BinData();
            success = bd.AppendString(csrPem, "utf-8");

            csr.csr = bd.GetEncoded("base64");


            bd = new Chilkat.BinData();
            success = bd.AppendString(eccPrivKeyJwk, "utf-8");

            // Certificate.Load(Entity.CSR) reverses this step: it base64-decodes pk and loads the
            // result as JWK.
            csr.pk = bd.GetEncoded("base64");


            #endregion         

            return csr;

        }

    }
}
