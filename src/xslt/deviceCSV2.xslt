<?xml version="1.0" encoding="utf-8"?>
<!-- A device's line of ExportAllOne's CSV, in the columns of conf/header.xml. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="common.xslt"/>
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:param name="count"/>
  <xsl:param name="Keyboards" select="0"/>
  <xsl:param name="HomeScreen" select="0"/>
  <xsl:param name="WiFi" select="0"/>

  <xsl:template name="kind">デバイス</xsl:template>

  <xsl:template match="/Root">
    <xsl:call-template name="kind"/>
    <xsl:call-template name="cells"><xsl:with-param name="nodes" select="DeviceName"/></xsl:call-template>
    <xsl:call-template name="cells"><xsl:with-param name="nodes" select="Date"/></xsl:call-template>
    <xsl:call-template name="cells"><xsl:with-param name="nodes" select="Tag"/></xsl:call-template>
    <xsl:call-template name="cells"><xsl:with-param name="nodes" select="AppleID"/></xsl:call-template>
    <xsl:call-template name="cells"><xsl:with-param name="nodes" select="PhoneNumber"/></xsl:call-template>
    <xsl:call-template name="cells"><xsl:with-param name="nodes" select="IMEI"/></xsl:call-template>
    <xsl:call-template name="cells"><xsl:with-param name="nodes" select="SerialNumber"/></xsl:call-template>
    <xsl:call-template name="cells"><xsl:with-param name="nodes" select="ProductVersion"/></xsl:call-template>
    <xsl:call-template name="cells"><xsl:with-param name="nodes" select="TimeZone"/></xsl:call-template>
    <xsl:call-template name="cells">
      <xsl:with-param name="nodes" select="AppleKeyboards/*"/>
      <xsl:with-param name="count" select="$Keyboards"/>
    </xsl:call-template>
    <xsl:call-template name="cells">
      <xsl:with-param name="nodes" select="HomeScreen/*"/>
      <xsl:with-param name="count" select="$HomeScreen"/>
    </xsl:call-template>
    <xsl:call-template name="cells">
      <xsl:with-param name="nodes" select="WiFi/*/SSID"/>
      <xsl:with-param name="count" select="$WiFi"/>
    </xsl:call-template>
    <xsl:value-of select="concat(',', $count)"/>
  </xsl:template>
</xsl:stylesheet>
