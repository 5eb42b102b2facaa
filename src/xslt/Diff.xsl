<?xml version="1.0" encoding="utf-8"?>
<!-- Copies the device and marks each element that a rule of the master (conf:master.xml) covers:
     match="true|false|short|extra", master="..." and unique="false". A container whose master
     element names a method of Diff is replaced by that method's result. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:msxsl="urn:schemas-microsoft-com:xslt" xmlns:diff="urn:devtanc-diff"
    exclude-result-prefixes="msxsl diff">
  <msxsl:script language="C#" implements-prefix="diff">
    <msxsl:assembly name="devTANC"/>
    <msxsl:using namespace="System.Xml.XPath"/>
    <msxsl:using namespace="jp.co.belnoria.ios.diff"/>
    <![CDATA[
    public XPathNodeIterator Method(string name, XPathNodeIterator master, XPathNodeIterator device)
    {
        return (XPathNodeIterator)typeof(Diff).GetMethod(name).Invoke(null, new object[] { master, device });
    }

    public bool Unique(XPathNodeIterator master, XPathNodeIterator device)
    {
        return UniqueChecker.Check(master, device);
    }
    ]]>
  </msxsl:script>
  <xsl:output method="xml" encoding="utf-8"/>

  <xsl:template match="/Root">
    <xsl:call-template name="element">
      <xsl:with-param name="m" select="document('conf:master.xml')/Root"/>
    </xsl:call-template>
  </xsl:template>

  <!-- $p: the master element of the parent; the master element is the one at the same place -->
  <xsl:template match="*">
    <xsl:param name="p"/>
    <xsl:variable name="n" select="name()"/>
    <xsl:call-template name="element">
      <xsl:with-param name="m" select="$p/*[name() = $n][count(current()/preceding-sibling::*[name() = $n]) + 1]"/>
    </xsl:call-template>
  </xsl:template>

  <xsl:template name="element">
    <xsl:param name="m"/>
    <xsl:variable name="method" select="string($m/@method)"/>
    <xsl:variable name="rule" select="string($m/@rule)"/>
    <xsl:variable name="compare" select="string($m/@compare)"/>
    <xsl:choose>
      <xsl:when test="$method = 'TripleClickCheck'">
        <xsl:copy-of select="diff:Method($method, $m, .)"/>
      </xsl:when>
      <xsl:when test="$method != ''">
        <xsl:copy>
          <xsl:copy-of select="diff:Method($method, $m, .)"/>
        </xsl:copy>
      </xsl:when>
      <xsl:otherwise>
        <xsl:copy>
          <xsl:copy-of select="@*"/>
          <xsl:if test="starts-with($rule, 'Full')">
            <xsl:attribute name="match"><xsl:value-of select="string(.) = string($m)"/></xsl:attribute>
            <xsl:attribute name="master"><xsl:value-of select="$m"/></xsl:attribute>
          </xsl:if>
          <xsl:if test="starts-with($rule, 'Front') or starts-with($rule, 'Rear')">
            <xsl:attribute name="match">
              <xsl:value-of select="(starts-with($rule, 'Front') and starts-with(., $compare))
                or (starts-with($rule, 'Rear') and substring(., string-length(.) - string-length($compare) + 1) = $compare)"/>
            </xsl:attribute>
            <xsl:attribute name="master"><xsl:value-of select="$compare"/></xsl:attribute>
          </xsl:if>
          <xsl:if test="$m/@unique = 'true' and not(diff:Unique($m, .))">
            <xsl:attribute name="unique">false</xsl:attribute>
          </xsl:if>
          <xsl:apply-templates select="node()">
            <xsl:with-param name="p" select="$m"/>
          </xsl:apply-templates>
          <!-- what the master rules and the device lacks -->
          <xsl:variable name="d" select="."/>
          <xsl:for-each select="$m/*[descendant-or-self::*/@rule]">
            <xsl:variable name="n" select="name()"/>
            <xsl:if test="count($d/*[name() = $n]) &lt;= count(preceding-sibling::*[name() = $n])">
              <xsl:element name="{$n}">
                <xsl:attribute name="match">short</xsl:attribute>
                <xsl:attribute name="master"><xsl:value-of select="."/></xsl:attribute>
              </xsl:element>
            </xsl:if>
          </xsl:for-each>
        </xsl:copy>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
