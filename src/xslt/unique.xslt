<?xml version="1.0" encoding="utf-8"?>
<!-- Adds to UniqueChecker each device element whose master element (conf:master.xml) has unique="true". -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:msxsl="urn:schemas-microsoft-com:xslt" xmlns:diff="urn:devtanc-diff"
    exclude-result-prefixes="msxsl diff">
  <msxsl:script language="C#" implements-prefix="diff">
    <msxsl:assembly name="devTANC"/>
    <msxsl:using namespace="System.Xml.XPath"/>
    <msxsl:using namespace="jp.co.belnoria.ios.diff"/>
    <![CDATA[
    public string Add(XPathNodeIterator device)
    {
        UniqueChecker.Add(device);
        return "";
    }
    ]]>
  </msxsl:script>
  <xsl:output method="xml" encoding="utf-8"/>

  <xsl:template match="/Root">
    <Root>
      <xsl:apply-templates select="*">
        <xsl:with-param name="p" select="document('conf:master.xml')/Root"/>
      </xsl:apply-templates>
    </Root>
  </xsl:template>

  <xsl:template match="*">
    <xsl:param name="p"/>
    <xsl:variable name="n" select="name()"/>
    <xsl:variable name="m" select="$p/*[name() = $n][count(current()/preceding-sibling::*[name() = $n]) + 1]"/>
    <xsl:if test="$m/@unique = 'true'">
      <xsl:value-of select="diff:Add(.)"/>
    </xsl:if>
    <xsl:apply-templates select="*">
      <xsl:with-param name="p" select="$m"/>
    </xsl:apply-templates>
  </xsl:template>
</xsl:stylesheet>
