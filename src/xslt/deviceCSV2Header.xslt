<?xml version="1.0" encoding="utf-8"?>
<!-- The head of ExportAllOne's CSV from conf/header.xml: a column each, and as many as the
     largest count for a container whose counter (conf/varCount.xml) the column names. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:param name="outputdate"/>
  <xsl:param name="Keyboards" select="0"/>
  <xsl:param name="HomeScreen" select="0"/>
  <xsl:param name="WiFi" select="0"/>

  <xsl:template match="/Header">
    <xsl:value-of select="concat('出力日時,', $outputdate, '&#13;&#10;')"/>
    <xsl:text>区分</xsl:text>
    <xsl:for-each select="Column">
      <xsl:call-template name="labels">
        <xsl:with-param name="count" select="number(not(@count)) + number(@count = 'Keyboards') * $Keyboards
          + number(@count = 'HomeScreen') * $HomeScreen + number(@count = 'WiFi') * $WiFi"/>
      </xsl:call-template>
    </xsl:for-each>
    <xsl:text>,差異がある項目数&#13;&#10;</xsl:text>
  </xsl:template>

  <xsl:template name="labels">
    <xsl:param name="count"/>
    <xsl:param name="i" select="1"/>
    <xsl:if test="$i &lt;= $count">
      <xsl:value-of select="concat(',', .)"/>
      <xsl:if test="@count"><xsl:value-of select="$i"/></xsl:if>
      <xsl:call-template name="labels">
        <xsl:with-param name="count" select="$count"/>
        <xsl:with-param name="i" select="$i + 1"/>
      </xsl:call-template>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
